/*
 * Pairs an integer Number with a Name string.
 */
namespace TALBEVIA.ActionCenter.Entities
{
    public class NamedEntity
    {
        public int Number { get; set; }
        public string Name { get; set; }
    }
}
