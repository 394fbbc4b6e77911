/*
 * Provides the shared base for a tab control that shows a roster solution; subclasses supply the
 * document, the tabs, the XML text and the export logic through the abstract members. The
 * constructor creates the tab control and subscribes to its selection changes, which switch the
 * window's dispatcher on for the "Roster" tab and off for any other. The table helpers wrap a
 * themed ScrollableTable in a border, optionally laid out beside a stats caption in a grid. The
 * XML preview builds its text on a worker task and replaces the content tab's children with it.
 * Export requires a problem path and reuses one save dialog stored on the window.
 */
using System;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace Optimization;

internal abstract class RosterTabBase
{
    /// <summary>
    /// Owning window; it receives dispatcher toggles and holds the export dialog shared across
    /// calls.
    /// </summary>
    internal RosterViewerWindow Window;

    private SearchModeKind searchMode;
    /// <summary>
    /// Created once in the constructor; GetTabControl hands it out as the visible element.
    /// </summary>
    protected SimpleTabControl Tabs;

    /// <summary>
    /// Return value may be null; Close, ClearSelectionBoxes and SetFileName check for that, but the
    /// ApplyNavigation, ApplySelection and ResetPaneOffset forwarders do not.
    /// </summary>
    internal abstract IHost GetDocument();

    /// <summary>The tab that shows the solution in XML.</summary>
    protected abstract SimpleTabItem GetContentTab();

    /// <summary>
    /// The tab that SelectBodyTab switches to.
    /// </summary>
    protected abstract SimpleTabItem GetSelectableTab();

    /// <summary>Build the solution XML.</summary>
    /// <returns>The solution XML.</returns>
    protected abstract string BuildXml(bool withNamesHidden);

    internal abstract IRosterProgress GetSettings();

    internal SimpleFrameworkElement GetTabControl() => Tabs;

    internal RosterTabBase(RosterViewerWindow window, SearchModeKind guiController)
    {
        Window = window;
        searchMode = guiController;
        Tabs = new SimpleTabControl();
        // Subscribed once, so every selection change, including one made by SelectBodyTab, reaches
        // OnTabSelectionChanged.
        Tabs.SelectionChanged += OnTabSelectionChanged;
    }

    /// <summary>
    /// Builds a 2x2 grid: a star-sized column holding the bordered table, a 230-pixel column for
    /// the optional stats box, a star-sized row, and a 22-pixel row for the caption.
    /// </summary>
    protected SimpleGrid CreateTableGrid(TextTableDataSource tableDataSource, string tableTitle, string statsTableTitle = null)
    {
        ScrollableTable rosterTable = new ScrollableTable(tableDataSource);
        rosterTable.Table.Body.ColumnPen = Theme.Current.TblInternalBorderPen;
        rosterTable.Table.Body.BackgroundExternalBrush = Theme.Current.WindowBackgroundBrush;
        rosterTable.Table.Header.BackgroundExternalBrush = Theme.Current.WindowBackgroundBrush;
        rosterTable.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.AutoCollapse;
        rosterTable.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.AutoCollapse;
        rosterTable.Table.HighlightRowsOnMouseOver = true;
        rosterTable.Table.ResizeColumnsToFillContainer = false;
        rosterTable.Table.Header.BackgroundInternalBrush =
            new SSolidColorBrush(Theme.Current.TabsTblHeaderBackgroundColor);

        SimpleBorder rosterContainer = new SimpleBorder
        {
            Child = rosterTable,
            Thickness = 0.0,
            Padding = new SimpleThickness(0.0),
            BorderStyle = BorderStyle.Single,
            BorderBrush = Theme.Current.DarkBackground ? SBrushes.Gray : SBrushes.LightGray,
            Background = rosterTable.Table.Body.BackgroundExternalBrush
        };

        SimpleGrid outerContainer = new SimpleGrid(2, 2);
        outerContainer.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
        outerContainer.SetColWidth(1, 0, new SimpleGridLength(230, SimpleGridUnitType.Pixel));
        outerContainer.SetRowHeight(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
        outerContainer.SetRowHeight(1, 0, new SimpleGridLength(22, SimpleGridUnitType.Pixel));
        // The table goes in cell (0,0) with 4 pixels of padding on each side.
        outerContainer.SetCellContent(0, 0, rosterContainer,
            new CellProperties { toppadding = 4, leftpadding = 4, bottompadding = 4, rightpadding = 4 });
        SimpleLabel rosterTableLabel = new SimpleLabel
        {
            Text = tableTitle,
            FontSize = 11,
            Foreground = Theme.Current.ForegroundBrush,
        };

        // The title label goes in cell (0,1), which lies in the 22-pixel row, so it sits as a
        // caption under the table.
        outerContainer.SetCellContent(0, 1, rosterTableLabel,
            new CellProperties { toppadding = 0, leftpadding = 2, bottompadding = 0, rightpadding = 0 });

        // A null or empty stats title skips the stats box entirely.
        if (!string.IsNullOrEmpty(statsTableTitle))
        {
            SimplePanel statsPanel = new SimplePanel()
            {
                Background = Theme.Current.DarkBackground
                    ? Theme.Current.BackgroundBrush
                    : SBrushes.WhiteSmoke
            };
            SimpleBorder statsPanelBorder = new SimpleBorder
            {
                BorderStyle = BorderStyle.Single,
                Thickness = SimpleGraphicsInterface.PixelWidth,
                Padding = new SimpleThickness(0.0),
                BorderBrush = Theme.Current.DarkBackground ? SBrushes.Gray : SBrushes.LightGray,
                Child = statsPanel
            };
            SimpleTextBlock statsText = new SimpleTextBlock
            {
                Text = statsTableTitle,
                Foreground = Theme.Current.ForegroundBrush,
                FontSize = 11,
                Margin = new SimpleThickness(2)
            };
            statsPanel.AddChild(statsText);
            outerContainer.SetCellContent(1, 0, statsPanelBorder,
                new CellProperties { toppadding = 4, leftpadding = 4, bottompadding = 4, rightpadding = 4 });
        }
        else
        {
            // Without stats the 230-pixel column is cut to zero width, so the star column gives
            // the table the full width.
            outerContainer.SetColWidth(1, 0, new SimpleGridLength(0, SimpleGridUnitType.Pixel));
        }

        return outerContainer;
    }

    /// <summary>Called when tab has been changed by user.</summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnTabSelectionChanged(object sender, SimpleSelectionChangedEventArgs e)
    {
        if (sender is SimpleTabControl tabControl)
        {
            // The header is compared without regard to case, so "roster" also enables the
            // dispatcher.
            if (tabControl.SelectedItem.Header.Equals("Roster", StringComparison.OrdinalIgnoreCase))
            {
                Window.UpdateDispatcher(true);
            }
            else
            {
                Window.UpdateDispatcher(false);
            }
        }
    }

    internal void ApplyNavigation()=> this.GetDocument().ActiveView.ApplyNavigation();

    internal void ApplySelection() => this.GetDocument().ActiveView.ApplySelection();

    internal void ResetPaneOffset()=> this.GetDocument().ActiveView.ResetPaneOffset();

    internal void Close()
    {
        CloseCurrent();
    }

    private void CloseCurrent()
    {
        // Does nothing when no document is present.
        this.GetDocument()?.OnShown();
    }

    /// <summary>
    /// Deactivates the document if there is one, then removes the global selection box; the result
    /// is true on every path.
    /// </summary>
    internal bool ClearSelectionBoxes()
    {
        this.GetDocument()?.Deactivate();
        SelectionBoxManager.Current.RemoveSelectionBox();
        return true;
    }

    /// <summary>Limit displayed rows in the current table to the specified string.</summary>
    /// <param name="filterString">The string to filter the table records for.</param>
    internal void SetFileName(string filterString)
    {
        // Returns quietly when there is no document or it has no data panel, so the call is
        // harmless before a document exists.
        if (this.GetDocument() == null || this.GetDocument().DataPanel == null)
        {
            return;
        }
        this.GetDocument().DataPanel.ShowConstraintFile(filterString);
    }

    /// <summary>Generate the solution XML and show it.</summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    protected async void RefreshXmlPreviewAsync(object sender, SimpleSelectionChangedEventArgs e)
    {
        // The progress dialog is shown before the work starts and closed after either outcome
        // below.
        ProgressDialog generatingDialog = new ProgressDialog(Window);
        generatingDialog.Message = "Generating XML...";
        generatingDialog.Show();
        string xml;
        try
        {
            bool reveal = false;
            // BuildXml runs on a thread-pool task with withNamesHidden set to false, so the wait
            // does not block the caller.
            xml = await Task.Run(() => this.BuildXml(reveal));
            ShowXml(xml);
        }
        catch (Exception exception)
        {
            // An exception from BuildXml is shown in the preview as its message text, not raised;
            // the async void method would give a caller nothing to await or catch.
            ShowXml(exception.Message);
        }
        generatingDialog.Close();
        // Redraws the content tab once its children have been replaced by ShowXml.
        GetContentTab().Refresh();
    }

    private void ShowXml(string xml)
    {
        // Lays out the text as a table with 14 as the second argument, drawn in the theme's
        // fixed-width typeface.
        ScrollableTable rosterWindow = global::ConstraintsBrowser.ConstraintsBrowserPanel.CreateTextTable(xml, 14);
        rosterWindow.Table.Body.typeface = Theme.Current.FixedWidthGlyphTypeface;
        SimpleBorder bdr = new SimpleBorder
        {
            Child = rosterWindow,
            Thickness = SimpleGraphicsInterface.PixelWidth,
            Padding = new SimpleThickness(0),
            BorderStyle = BorderStyle.Single,
            BorderBrush = Theme.Current.DarkBackground ? SBrushes.Gray : SBrushes.LightGray,
        };
        SimpleGrid sg = new SimpleGrid(1, 1);
        sg.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
        sg.SetRowHeight(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
        sg.SetCellContent(0, 0, bdr,
            new CellProperties { toppadding = 4, leftpadding = 0, bottompadding = 0, rightpadding = 0 });
        // The old content is cleared first so each refresh shows only the latest XML.
        GetContentTab().ClearChildren();
        GetContentTab().AddChild(sg);
    }

    /// <summary>Show or hide the content tab.</summary>
    internal void SetTabVisible(bool showRosterTab)
    {
        // Adds or removes the content tab itself; the control is redrawn in either case.
        if (showRosterTab)
        {
            Tabs.AddTab(GetContentTab());
        }
        else
        {
            Tabs.RemoveTab(GetContentTab());
        }
        Tabs.DrawTabControl();
    }

    internal void SelectBodyTab()
    {
        // Reselecting and redrawing happen only when the selection actually changes, which avoids
        // a redundant redraw and selection event.
        if (Tabs.SelectedItem != GetSelectableTab())
        {
            Tabs.SelectedItem = GetSelectableTab();
            Tabs.DrawTabControl();
        }
    }

    /// <summary>Export the solution to a file chosen by the user.</summary>
    internal async Task ExportSolutionAsync()
    {
        // Without a problem path the relative name below cannot be computed, so the user is told
        // and the export stops.
        if (GetProblemPath() == null)
        {
            MessageDialog messageBox2 = new MessageDialog(new string[1] { "OK" }, 0, 0);
            messageBox2.SetTitle("Problem file path missing");
            messageBox2.SetMessage("The file path to the problem is required for the problem to be saved.");
            messageBox2.Show();
            return;
        }
        // The save dialog is created on first use and kept on the window, so later exports reuse
        // it; title and filter are reset on every call.
        if (Window.exportDialog == null)
        {
            Window.exportDialog = WindowInterface.Current.CreateSaveFileDialog();
            Window.exportDialog.FilterIndex = 0;
            Window.exportDialog.AddExtension = true;
            Window.exportDialog.RestoreDirectory = false;
        }
        Window.exportDialog.Title = "Export solution";
        Window.exportDialog.Filter = "Solution file (*.roster;*.xml)|*.roster;*.xml|All files (*.*)|*.*";
        if (await Window.exportDialog.ShowDialog())
        {
            // Only the first chosen file is used.
            string solutionFileName = Window.exportDialog.Files[0].FileName;
            Uri uri = new Uri(solutionFileName);
            Uri relativeTo = new Uri(GetProblemPath());
            // Makes the problem path relative to the solution file; for a solution
            // C:\a\out\s.roster and a problem C:\a\p.xml this gives "../p.xml". Both Uri
            // constructors require absolute paths and throw on relative ones.
            Uri uri2 = uri.MakeRelativeUri(relativeTo);
            // Decodes escapes such as %20 so the stored name matches the file system spelling.
            string prbName = Uri.UnescapeDataString(uri2.OriginalString);

            ExportSolution(solutionFileName, prbName);
        }
    }

    internal abstract string GetDisplayName();

    /// <summary>The name of the roster problem for the current solution (including the file path)</summary>
    internal abstract string GetProblemPath();

    internal abstract void ExportSolution(string solutionFilePath, string prbName);

    internal abstract Task ReloadAsync();

    /// <summary>
    /// Applies the same table styling as CreateTableGrid plus a fixed-width typeface, but returns
    /// only the bordered table, with no grid, caption or stats box.
    /// </summary>
    internal static SimpleFrameworkElement CreateReadOnlyTable(TableDataSource dataSource)
    {
        ScrollableTable view = new ScrollableTable(dataSource);
        view.Table.Body.ColumnPen = Theme.Current.TblInternalBorderPen;
        view.Table.Body.typeface = Theme.Current.FixedWidthGlyphTypeface;
        view.Table.Body.BackgroundExternalBrush = Theme.Current.WindowBackgroundBrush;
        view.Table.Header.BackgroundExternalBrush = Theme.Current.WindowBackgroundBrush;
        view.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.AutoCollapse;
        view.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.AutoCollapse;
        view.Table.HighlightRowsOnMouseOver = true;
        view.Table.ResizeColumnsToFillContainer = false;
        view.Table.Header.BackgroundInternalBrush =
            new SSolidColorBrush(Theme.Current.TabsTblHeaderBackgroundColor);

        SimpleBorder bdr = new SimpleBorder
        {
            Child = view,
            Thickness = 0.0,
            Padding = new SimpleThickness(0.0),
            BorderStyle = BorderStyle.Single,
            BorderBrush = Theme.Current.DarkBackground ?
                SBrushes.Gray : SBrushes.LightGray,
            Background = view.Table.Body.BackgroundExternalBrush
        };
        return bdr;
    }
}
