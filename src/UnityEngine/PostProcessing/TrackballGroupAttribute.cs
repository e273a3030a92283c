/*
 * Property attribute with no fields, so only its presence on a field can be detected.
 */
namespace UnityEngine.PostProcessing
{
	public sealed class TrackballGroupAttribute : PropertyAttribute
	{
	}
}
