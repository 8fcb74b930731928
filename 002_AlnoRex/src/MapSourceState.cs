/*
 * Adds no members to GeoStorageState; its constructor only calls the base one.
 */
namespace AlnoRex
{
    public class MapSourceState : GeoStorageState
    {
        public MapSourceState() : base() { }
    }
}
