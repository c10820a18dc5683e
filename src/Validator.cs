/*
 * Gives Validator a private constructor, so outside code cannot create instances.
 */
namespace Dalrivex.GraphicsMill
{
	internal partial class Validator
	{
		private Validator() {}
	}
}
