/*
 * Checks the setup flow against a FakePortal: two preview requests and a setup job submission,
 * including the exact paths, query strings and job body that ApiClient sends. Also checks that
 * ViewModelSetup counts as accepted only while both the source and data-services parts are
 * accepted.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using SelvaVex.Director;
using SelvaVex.Migration.Shared.DTO.Director.Common;
using SelvaVex.Migration.Shared.DTO.Director.Track;
using SelvaVex.Migration.Shared.DTO.Director.Track.Administration;
using SelvaVex.VsExtension.Cli.Services;
using SelvaVex.VsExtension.Cli.ViewModels;

namespace SelvaVex.Tests;

public class SetupTests
{
    [Fact]
    public async Task PreviewsAreLoadedAndTheSetupJobIsSubmittedWithTheDialogsChoice()
    {
        Guid trackID = Guid.NewGuid();
        // Routes match on path suffixes. Any other path, such as the job submission, gets an empty
        // 200.
        var portal = new FakePortal(request => request.RequestUri!.AbsolutePath switch
        {
            var path when path.EndsWith("/setup/source") => FakePortal.Json(new[]
            {
                new ActionRow { ObjectType = "Table", DisplayName = "Customer", Action = "Create", Project = "Sales" }
            }),
            var path when path.EndsWith("/setup/dataservices") => FakePortal.Json(new[]
            {
                new DatabaseActionRow { ObjectType = "View", DisplayName = "Orders", Action = "Alter" }
            }),
            _ => new HttpResponseMessage(System.Net.HttpStatusCode.OK)
        });
        using var host = portal.Services();
        var apiClient = host.Services.GetRequiredService<ApiClient>();

        var sourceRows = await apiClient.GetSourceEngineSetupPreview(trackID);
        var dataServiceRows = await apiClient.GetDataServicesSetupPreview(trackID, isExport: true, isImport: false);
        await apiClient.SubmitSetupJobAsync(trackID, EngineCode.FSM, waitForDebug: true, CancellationToken.None);

        Assert.Equal("Sales", Assert.Single(sourceRows).Project);
        Assert.Equal("Orders", Assert.Single(dataServiceRows).DisplayName);
        Assert.Equal($"/api/tracks/{trackID}/setup/source", portal.Requests[0].PathAndQuery);
        // Booleans appear as True and False, the form bool.ToString gives.
        Assert.Equal($"/api/tracks/{trackID}/setup/dataservices?isExport=True&isImport=False", portal.Requests[1].PathAndQuery);
        // Index 2 is the third request sent, which is the job submission after the two previews.
        var submitted = portal.Body<JobSubmitParameters>(2)!;
        Assert.Equal(trackID, submitted.TrackID);
        Assert.True(submitted.WaitForDebug);
        var job = Assert.Single(submitted.JobParameterDataList);
        Assert.Equal((int)JobType.TrackSetup, job.JobTypeID);
        // The engine code is expected inside the job's XML as its enum name.
        Assert.Equal("<TrackSetup><EngineCode>FSM</EngineCode></TrackSetup>", job.Xml);
    }

    [Fact]
    public void SetupIsAcceptedOnlyOnceBothPartsAreAndEachChangeIsAnnounced()
    {
        var viewModel = new ViewModelSetup();
        var changes = new List<string?>();
        viewModel.PropertyChanged += (_, args) => changes.Add(args.PropertyName);

        viewModel.SourceAccepted = true;
        Assert.False(viewModel.Accepted);
        viewModel.DataServicesAccepted = true;
        Assert.True(viewModel.Accepted);
        // Setting the same value again should not announce anything. The expected count of 3
        // therefore comes from the three real changes: source on, data services on, and source
        // off.
        viewModel.SourceAccepted = true;
        viewModel.SourceAccepted = false;

        Assert.False(viewModel.Accepted);
        Assert.Equal(3, changes.Count(name => name == nameof(ViewModelSetup.Accepted)));
    }
}
