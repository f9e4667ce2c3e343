/*
 * Checks the client calls behind debugging against a fake portal. The portal answers each request
 * through a routing function and records what it received. The calls cover fetching runtime
 * information, downloading the runtime archive, and submitting debug jobs whose parameters travel
 * as XML. The first test makes the calls in the order the debug view uses them, then reads the
 * recorded requests by index, so its assertions depend on that order. The second covers a failing
 * portal with no cached version. The third checks the XML an export parameter writes, with no
 * portal at all.
 */
using System.Net;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using SelvaVex.Director;
using SelvaVex.Director.JobParameters;
using SelvaVex.Migration.Shared.DTO.Director.Track;
using SelvaVex.Migration.Shared.DTO.Director.VS;
using SelvaVex.VsExtension.Cli.Services;

namespace SelvaVex.Tests;

public class DebugTests
{
    [Fact]
    public async Task DebugCallsFetchTheRuntimeAndCreateTheJobsInDebugViewOrder()
    {
        // Fresh random IDs mean each assertion proves the value travelled through the client
        // instead of matching some default.
        Guid trackID = Guid.NewGuid(), entityID = Guid.NewGuid(), eventID = Guid.NewGuid();
        byte[] runtimeZip = [0x50, 0x4B, 0x05, 0x06, 1, 2, 3];
        // Any request that is neither the runtime lookup nor the download counts as a job
        // submission and gets the pre-incremented counter, so the export job receives 42 and the
        // import job 43.
        int nextJobInstance = 41;
        // Routing uses AbsolutePath, which excludes the query string, so the versioned runtime
        // lookup still matches "/api/vs/runtime".
        var portal = new FakePortal(request => request.RequestUri!.AbsolutePath switch
        {
            "/api/vs/runtime" => FakePortal.Json(new RuntimeDownloadInfo
            {
                RuntimeID = "runtime/2.0.zip",
                DownloadUrl = "downloads/runtime-2.0.zip",
                MasterConnectionString = "Server=master"
            }),
            "/downloads/runtime-2.0.zip" => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(runtimeZip) },
            _ => FakePortal.Json(++nextJobInstance)
        });
        using var host = portal.Services();
        var apiClient = host.Services.GetRequiredService<ApiClient>();
        string localZip = Path.GetTempFileName();

        try
        {
            RuntimeDownloadInfo? runtime = await apiClient.RetrieveRuntimeAsync("1.5.0.0", CancellationToken.None);
            // The download is routed by the path of the relative DownloadUrl returned above, so
            // the file written to localZip should hold runtimeZip.
            await host.Services.GetRequiredService<FileApiClient>().DownloadZipFileAsync(localZip, runtime!.DownloadUrl);

            // A business object chosen with one of its user events, as DebugView's export job builds it.
            var export = new ExportEntityExport { Action = "ExportByEvent", Limit = 10 };
            export.AddEntityEvents(entityID, "Customer").AddUserEvent("SRC", eventID, "Changed");
            int exportInstance = await apiClient.CreateDebugJobAsync(trackID, export, "Customer [debug]", CancellationToken.None);
            // An item set, as DebugView's import job builds it.
            var import = new ImportEntityImport { Action = "ImportByItemSet", IncludeDescendants = false };
            import.AddSet(7, "Nightly");
            int importInstance = await apiClient.CreateDebugJobAsync(trackID, import, "ItemSet", CancellationToken.None);

            // Recorded requests are, in order, 0 the runtime lookup, 1 the download, 2 the export
            // job and 3 the import job; the version argument must appear as a query parameter.
            Assert.Equal("/api/vs/runtime?version=1.5.0.0", portal.Requests[0].PathAndQuery);
            Assert.Equal(runtimeZip, await File.ReadAllBytesAsync(localZip));
            Assert.Equal((42, 43), (exportInstance, importInstance));

            var exportJob = portal.Body<SingleJobSubmitParameter>(2)!;
            // The export job must carry the given track and header, the numeric value of its job
            // type, and WaitForDebug set.
            Assert.Equal((trackID, "Customer [debug]", (int)JobType.ExportEntityExport, true),
                (exportJob.TrackID, exportJob.Header, exportJob.JobTypeID, exportJob.WaitForDebug));
            XElement exportXml = XElement.Parse(exportJob.JobParameterXml!);
            Assert.Equal("ExportByEvent", (string?)exportXml.Element("Action"));
            XElement entityEvents = exportXml.Element("EntityEvents")!;
            Assert.Equal(entityID, (Guid)entityEvents.Element("EntityID")!);
            XElement userEvent = entityEvents.Element("Event")!;
            // A user event is written with System false and keeps its engine label, event ID and
            // message as child elements.
            Assert.Equal((false, eventID, "SRC", "Changed"),
                ((bool)userEvent.Attribute("System")!, (Guid)userEvent.Element("EventID")!, (string?)userEvent.Element("EngineLabel"), (string?)userEvent.Element("Message")));

            var importJob = portal.Body<SingleJobSubmitParameter>(3)!;
            Assert.Equal((int)JobType.ImportEntityImport, importJob.JobTypeID);
            XElement itemSet = XElement.Parse(importJob.JobParameterXml!).Element("ItemSet")!;
            // The item set added with AddSet(7, "Nightly") must come back as SetID and Source
            // under ItemSet.
            Assert.Equal((7, "Nightly"), ((int)itemSet.Element("SetID")!, (string?)itemSet.Element("Source")));
        }
        finally
        {
            // GetTempFileName has already created the file, so it is removed here even when an
            // assertion fails.
            File.Delete(localZip);
        }
    }

    [Fact]
    public async Task RuntimeIsAskedForWithoutVersionWhenNothingIsCachedAndIsNullWhenThePortalFails()
    {
        // Every request gets 404, whatever its path.
        var portal = new FakePortal(_ => new HttpResponseMessage(HttpStatusCode.NotFound));
        using var host = portal.Services();

        RuntimeDownloadInfo? runtime = await host.Services.GetRequiredService<ApiClient>().RetrieveRuntimeAsync(null, CancellationToken.None);

        Assert.Null(runtime);
        // A null version adds no query string, and a single recorded request shows the 404 was not
        // retried.
        Assert.Equal("/api/vs/runtime", Assert.Single(portal.Requests).PathAndQuery);
    }

    [Fact]
    public void SystemEventsAreMarkedAndAnUnsetLimitIsWrittenAsNil()
    {
        var export = new ExportEntityExport { Action = "ExportByEvent" };
        // AddSystemEvent takes no event ID, unlike AddUserEvent.
        export.AddEntityEvents(Guid.NewGuid(), "Order").AddSystemEvent("TGT", "Deleted");

        XElement xml = XElement.Parse(export.ToXml());

        XElement systemEvent = xml.Element("EntityEvents")!.Element("Event")!;
        Assert.True((bool)systemEvent.Attribute("System")!);
        // A system event is marked with System true and written with Guid.Empty as its EventID.
        Assert.Equal(Guid.Empty, (Guid)systemEvent.Element("EventID")!);
        // Limit was never set, yet it is still emitted, as an element carrying xsi:nil="true".
        Assert.Equal("true", (string?)xml.Element("Limit")!.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")));
    }
}
