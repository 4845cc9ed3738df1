/*
 * Defines a single negative property identifier, OutputsManager.
 */
namespace Selbedex.AdvInstExtUtils
{
	public enum AdvInstVshPropsSet
	{
		OutputsManager = -999
	}
}
