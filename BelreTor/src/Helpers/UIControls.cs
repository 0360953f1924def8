/*
 * Declares an empty UIControls class with only a parameterless constructor.
 */
namespace BelreTor.Helpers
{
	class UIControls
	{
		public UIControls ()
		{
		}
	}
}
