using System.Xml;
using System.Xml.Serialization;

namespace SelvaVex.Director.JobParameters;

/// <summary>
/// The parameters of one Director job, sent to the Portal as XML together with the job type they run as.
/// </summary>
public abstract class JobParametersBase
{
    [XmlIgnore]
    public abstract JobType JobType { get; }

    public string ToXml()
    {
        var serializer = new XmlSerializer(GetType());
        using var text = new StringWriter();
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            serializer.Serialize(writer, this, new XmlSerializerNamespaces([XmlQualifiedName.Empty]));
        }
        return text.ToString();
    }
}
