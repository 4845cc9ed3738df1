/*
 * Holds the process-wide Advanced Installer core, created once in the static constructor from the
 * access type. Only the CommandLine type returns an object, AiCommandLine; the Com and PowerShell
 * types return null. AdvInstLangs reads AdvInstCore when it loads its language list.
 */
using Selbedex.AdvInstExtUtils.Core;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Selbedex.AdvInstExtUtils
{
    public static class AppContext
    {
        public enum AiCoreAccessType
        {
            CommandLine = 0,
            PowerShell,
            Com
        }

        /// <summary>
        /// Fixed at CommandLine and read only by the static constructor, so AdvInstCore is an
        /// AiCommandLine.
        /// </summary>
        private static AiCoreAccessType mAiCoreType = AiCoreAccessType.CommandLine;

        public static IAdvInstCore AdvInstCore { get; private set; }

        static AppContext()
        {
            AdvInstCore = GetCoreByType(mAiCoreType);
        }

        
        private static IAdvInstCore GetCoreByType(AiCoreAccessType aCoreType)
        {
            switch (aCoreType)
            {
                case AiCoreAccessType.CommandLine:
                return new AiCommandLine();
                case AiCoreAccessType.Com:
                return null;
                case AiCoreAccessType.PowerShell:
                return null;

                default:
                return null;
            }
        }
    }
}
