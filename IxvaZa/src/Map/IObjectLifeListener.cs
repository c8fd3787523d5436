using IxvaZa.Entities;

namespace IxvaZa.Map
{
    /// <summary>
    /// Told by Map.Manager when an entity joins or leaves the map's object list.
    /// </summary>
    public interface IObjectLifeListener
    {
        void OnObjectCreated(BaseEntity entity);
        void OnObjectDestroyed(BaseEntity entity);
    }
}
