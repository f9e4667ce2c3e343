using System.Xml.Serialization;

namespace SelvaVex.Director.JobParameters;

/// <summary>
/// Job parameters that can run by the events of business objects.
/// </summary>
public abstract class EntityJobParametersBase : JobParametersBase
{
    [XmlElement("EntityEvents")]
    public List<EntityEvents> EntityEventList { get; set; } = [];

    public EntityEvents AddEntityEvents(Guid entityID, string entityName)
    {
        var entityEvents = new EntityEvents { EntityID = entityID, EntityName = entityName };
        EntityEventList.Add(entityEvents);
        return entityEvents;
    }
}
