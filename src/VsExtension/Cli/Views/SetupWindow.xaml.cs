/*
 * Shows setup previews for a track and asks the user to accept them before a setup job runs.
 * LoadAsync must be called first: it fills the source and data-service action rows, marks any
 * empty list as already accepted, sets the DataContext and reports whether anything still awaits
 * acceptance. The ShowDialog overload then shows the window modally and hands back the
 * WaitForDebug choice.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using SelvaVex.Migration.Shared.DTO.Director.Track.Administration;
using SelvaVex.VsExtension.Cli.Services;
using SelvaVex.VsExtension.Cli.ViewModels;

namespace SelvaVex.VsExtension.Cli.Views;

public partial class SetupWindow : Window
{
    private readonly ApiClient _apiClient;
    private ViewModelSetup ViewModel { get; }

    public SetupWindow(ApiClient apiClient, ViewModelSetup viewModel)
    {
        InitializeComponent();
        _apiClient = apiClient;
        ViewModel = viewModel;
    }

    public async Task<bool> LoadAsync(Guid trackID, bool isExport, bool isImport)
    {
        // Source actions apply only to export; otherwise the section is hidden and counts as
        // accepted.
        if (isExport)
        {
            var sourceRows = await _apiClient.GetSourceEngineSetupPreview(trackID);

            ViewModel.SourceActionRows
                = new ObservableCollection<ViewModelActionRow>(sourceRows.Select(row => new ViewModelActionRow(row)));

            // An empty preview needs no acceptance, so it starts as accepted.
            ViewModel.SourceAccepted = !ViewModel.SourceActionRows.Any();
            ViewModel.DisplaySource = true;
        }
        else
        {
            ViewModel.SourceActionRows = new ObservableCollection<ViewModelActionRow>(Enumerable.Empty<ViewModelActionRow>());
            ViewModel.DisplaySource = false;
            ViewModel.SourceAccepted = true;
        }

        // Data-service rows are always loaded, with both direction flags passed through.
        var dataServicesRows = await _apiClient.GetDataServicesSetupPreview(trackID, isExport, isImport);

        ViewModel.DataServiceActionRows
            = new ObservableCollection<ViewModelActionRow>(dataServicesRows.Select(row => new ViewModelActionRow(row)));

        ViewModel.DataServicesAccepted = !ViewModel.DataServiceActionRows.Any();

        DataContext = ViewModel;

        // True means the user still has something to accept, so the caller should show the dialog.
        return !ViewModel.Accepted;
    }
    public bool? ShowDialog(out bool waitForDebug)
    {
        bool? dialogResult = ShowDialog();
        // Read after the dialog closes, so it reflects the user's final choice.
        waitForDebug = ViewModel.WaitForDebug;
        return dialogResult;
    }

    private void OnSourceAcceptClicked(object sender, RoutedEventArgs e) => ViewModel.SourceAccepted = true;

    private void OnDataServicesAcceptClicked(object sender, RoutedEventArgs e) => ViewModel.DataServicesAccepted = true;

    private void OnConfirmClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Stretches the first column to fill whatever width the other columns leave. For example, a
    /// 600-wide list minus a 17-wide scrollbar gives 583; with other columns of 200 and 100, the
    /// first column gets 283. Math.Max keeps it from going negative.
    /// </summary>
    private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is ListView listView)
        {
            double availableWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            if (listView.View is GridView gridView)
            {
                double widthSoFar = 0;

                for (int i = 1; i < gridView.Columns.Count; i++)
                {
                    widthSoFar += gridView.Columns[i].ActualWidth;
                }

                double remainingWidth = Math.Max(0, availableWidth - widthSoFar);

                gridView.Columns[0].Width = remainingWidth;
            }
        }
    }
}
