/*
 * Property attribute that holds a float minimum, which is set once in the constructor.
 */
namespace UnityEngine.PostProcessing
{
	public sealed class MinAttribute : PropertyAttribute
	{
		public readonly float min;

		public MinAttribute(float min)
		{
			this.min = min;
		}
	}
}
