using System.Xml.Serialization;

namespace SelvaVex.Director.JobParameters;

/// <summary>
/// The events of one business object that a job runs by.
/// </summary>
public class EntityEvents : JobEntity
{
    [XmlElement("Event")]
    public List<EntityEvent> Events { get; set; } = [];

    public void AddSystemEvent(string? engineLabel, string? message) =>
        Events.Add(new EntityEvent { System = true, EngineLabel = engineLabel, Message = message });

    public void AddUserEvent(string? engineLabel, Guid eventID, string? message) =>
        Events.Add(new EntityEvent { EventID = eventID, EngineLabel = engineLabel, Message = message });
}

public class EntityEvent
{
    [XmlAttribute]
    public bool System { get; set; }

    public Guid EventID { get; set; }

    public string? EngineLabel { get; set; }

    public string? Message { get; set; }
}
