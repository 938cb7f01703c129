/*
 * Declares one method that returns a configuration file path.
 */
namespace CALLAREL.PhotoTag
{
	public interface IConfigurationProvider
   {
      string GetConfigurationPath();
	}
}
