/*
 * Holds a list of tag prefixes, which is empty unless assigned.
 */
namespace IxnoTec.Models
{
	public class TagPrefixSettings
	{
		public List<string> Prefixes { get; set; } = new();
    }
}
