using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AdvInstVSIntegration.Tests")]
