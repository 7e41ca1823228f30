/*
 * Holds a name and a category; both can still be set after construction.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
    public class MergeTextItem
    {
        public MergeTextItem(string name, string category)
        {
            Name = name;
            Category = category;
        }

        public string Name { get; set; }
        public string Category { get; set; }
    }
}
