 /*
  * Builds a start view that lists recently opened files that still exist on disk. They are shown
  * in up to three tables grouped by solver type, followed by an optional caller-supplied panel, a
  * separator line and an About link. OnDraw rebuilds everything on every draw. It sorts the recent
  * list into groups and builds one table per non-empty group with GetRecentRostersTable. It then
  * lays each table out once so GetTableColWidths can merge the widest column widths into one
  * shared array, and SetTableColWidths applies that array to every table before placing them down
  * the page with a running vertical cursor. Clicking any link passes its Uri to the window's
  * Navigator.
  */
 using System;
 using System.Collections.Generic;
 using System.IO;

 using RosterViewerLib;
 using RosterViewerLib.SimpleFramework;
 using RosterViewerLib.SimpleFramework.Controls;
 using RosterViewerLib.SimpleFramework.Input;
 using RosterViewerLib.SimpleFramework.Media;

namespace Optimization
{
    /// <summary>
    /// Start-page element that owns no persistent layout: children and drawing visuals are cleared
    /// and recreated each time OnDraw runs.
    /// </summary>
    class RecentFilesPanel : SimpleFrameworkElement
    {
        #region variables

        /// <summary>
        /// Each of these three table fields is replaced by a fresh table whenever its group has at
        /// least one existing file. When the group is empty, the old table stays in the field but
        /// is not added as a child, because the drawing code checks the list counts, not the
        /// fields.
        /// </summary>
        ReadOnlyTable m_RecentShiftSolverRostersTable = null;
        ReadOnlyTable m_RecentScheduleSolverRostersTable = null;
        ReadOnlyTable m_RecentRostersTable = null;
        /// <summary>
        /// Supplied by the creator and may be null, in which case nothing is drawn for it. OnDraw
        /// only shifts its margin for the duration of one Redraw.
        /// </summary>
        SimplePanel m_StartupControlsPanel = null;
        #endregion variables

        #region constructors and destructor

        public RecentFilesPanel(SimplePanel startupControls)
            : base()
        {
            this.m_StartupControlsPanel = startupControls;
        }

        #endregion constructors and destructor

        /// <summary>
        /// Builds the whole view from current settings on each call, so changes to the recent list
        /// show up on the next draw without extra bookkeeping.
        /// </summary>
        protected override void OnDraw(SPoint locationInContainer, SSize availableSize,
                                                                            SPoint offsetLocation, SSize containerSize)
        {
            // Entries keep their settings order within each group, because the loop below appends
            // them in sequence.
            List<RecentInstance> recentRosters = 
                RosterViewerWindow.Settings.RecentRosters;

            DefaultTheme theme = Theme.Current;

            SRect myRect = this.Container;
            var containerSz = myRect.Size;

            // Both are cleared before rebuilding; otherwise every redraw would stack another copy
            // of the tables, links and background.
            base.ClearDrawingVisuals();
            base.ClearChildren();

            // One drawing visual collects the background, headings and separator line. It stays
            // open until every section is drawn and is added only after dc.Close().
            SDrawingVisualWrapper qualityVisualWrapper = new SDrawingVisualWrapper();
            IDrawingContext dc = qualityVisualWrapper.RenderOpen();

            var X = 0.0;
            var Y = 0.0;

            DrawingHelper.DrawBackground(dc, Theme.Current.BackgroundBrush, null,
                                        new SRect(X, Y, containerSz.Width, containerSz.Height));

            // verticalMargin works as a running y cursor that starts at 10 and grows past each
            // heading, table and panel; horizontalMargin stays fixed as the left inset.
            double fontSize = 11;
            double horizontalMargin = 10;
            double verticalMargin = 10;
            double topOffset = 10;
            double padding = 18;

            // Setting the current directory lets relative file names in the recent list resolve
            // against the app data folder for File.Exists. Only DirectoryNotFoundException is
            // caught, so the view then still draws using whatever directory was current.
            try
            {
                Directory.SetCurrentDirectory(RosterViewerWindow.AppDataDir());
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("The specified directory does not exist. {0}", e);
            }

            // Capacities use the full list length as an upper bound, since no group can hold more
            // entries than the whole list.
            List<RecentInstance> rosters = new List<RecentInstance>(recentRosters.Count);
            List<RecentInstance> shiftSolverRosters = new List<RecentInstance>(recentRosters.Count);
            List<RecentInstance> scheduleSolverRosters = new List<RecentInstance>(recentRosters.Count);

            foreach (var inst in recentRosters)
            {
                //Check if file exists
                if (!File.Exists(inst.FileName))
                {
                    continue;
                }

                // Entries of any other instance type match no case and are silently left out.
                switch (inst.Type)
                {
                    case RecentInstance.InstanceType.AutoRoster:
                        rosters.Add(inst);
                        break;

                    case RecentInstance.InstanceType.ShiftSolver:
                        shiftSolverRosters.Add(inst);
                        break;

                    case RecentInstance.InstanceType.ScheduleSolver:
                        scheduleSolverRosters.Add(inst);
                        break;
                }
            }

            // Starts as {0, 0}; each table raises an entry to its own column width if larger, so
            // the array ends with the widest Name and File widths across all tables.
            var colWidths = new Double[2]; // 0 = Name column, 1 = File column

            if (scheduleSolverRosters.Count > 0)
            {
                // The first Redraw against the full container lets the table size its
                // content-expanding columns, so their widths can be read just after.
                m_RecentScheduleSolverRostersTable = GetRecentRostersTable(scheduleSolverRosters);
                m_RecentScheduleSolverRostersTable.Redraw(Container.Location, Container.Size);

                // Example: ScheduleSolver Name width 150 and ShiftSolver Name width 230 leave
                // colWidths[0] = 230, so both tables later line up their columns.
                GetTableColWidths(m_RecentScheduleSolverRostersTable, colWidths);
            }

            if (shiftSolverRosters.Count > 0)
            {
                m_RecentShiftSolverRostersTable = GetRecentRostersTable(shiftSolverRosters);
                m_RecentShiftSolverRostersTable.Redraw(Container.Location, Container.Size);

                GetTableColWidths(m_RecentShiftSolverRostersTable, colWidths);
            }

            if (rosters.Count > 0)
            {
                m_RecentRostersTable = GetRecentRostersTable(rosters);
                m_RecentRostersTable.Redraw(Container.Location, Container.Size);

                GetTableColWidths(m_RecentRostersTable, colWidths);
            }

            {
                // Sections are drawn in a fixed order: ScheduleSolver, ShiftSolver, then
                // AutoRoster. Each draws a heading at the cursor, moves down topOffset, places its
                // table, then moves down by the table height plus padding.
                if (scheduleSolverRosters.Count > 0)
                {
                    SimpleFormattedText recents = new SimpleFormattedText("Recent ScheduleSolver files (pre-defined shifts)",
                                        Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, fontSize,
                                        0, SimpleTextTrimming.CharacterEllipsis, Int32.MaxValue, false);

                    // Example with the cursor at 10: the heading is drawn at y=10, the table
                    // starts at y=20, and a 60-high table moves the cursor to 20+60+18 = 98 for
                    // the next section.
                    DrawingHelper.DrawText(dc, recents, theme.ForegroundBrush, new SPoint(horizontalMargin, verticalMargin));
                    verticalMargin += topOffset;


                    // The table is added as a child before its final Redraw, so it is positioned
                    // as part of this element.
                    AddChild(m_RecentScheduleSolverRostersTable);

                    // Applies the merged widths from all groups, which also resets the table width
                    // to their sum.
                    SetTableColWidths(m_RecentScheduleSolverRostersTable, colWidths);

                    // The second Redraw places the table below its heading, inset by the margins,
                    // with a height equal to exactly the table's own content height.
                    m_RecentScheduleSolverRostersTable.Redraw(
                               new SPoint(Container.Location.X + horizontalMargin, Container.Location.Y + verticalMargin),
                                new SSize(Container.Width, m_RecentScheduleSolverRostersTable.TableHeight));
                    verticalMargin += m_RecentScheduleSolverRostersTable.TableHeight + padding;
                }

                if (shiftSolverRosters.Count > 0)
                {
                    SimpleFormattedText recents = new SimpleFormattedText("Recent ShiftSolver files (planning horizon split into short time intervals e.g. 15 mins)",
                                        Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, fontSize,
                                        0, SimpleTextTrimming.CharacterEllipsis, Int32.MaxValue, false);

                    DrawingHelper.DrawText(dc, recents, theme.ForegroundBrush, new SPoint(horizontalMargin, verticalMargin));
                    verticalMargin += topOffset;


                    AddChild(m_RecentShiftSolverRostersTable);

                    SetTableColWidths(m_RecentShiftSolverRostersTable, colWidths);

                    m_RecentShiftSolverRostersTable.Redraw(
                               new SPoint(Container.Location.X + horizontalMargin, Container.Location.Y + verticalMargin),
                                new SSize(Container.Width, m_RecentShiftSolverRostersTable.TableHeight));
                    verticalMargin += m_RecentShiftSolverRostersTable.TableHeight + padding;
                }

                if (rosters.Count > 0)
                {
                    SimpleFormattedText recents = new SimpleFormattedText("Recent AutoRoster files (shift types pre-defined, planning horizon split into days)",
                                        Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, fontSize,
                                        0, SimpleTextTrimming.CharacterEllipsis, Int32.MaxValue, false);

                    DrawingHelper.DrawText(dc, recents, theme.ForegroundBrush, new SPoint(horizontalMargin, verticalMargin));
                    verticalMargin += topOffset;


                    AddChild(m_RecentRostersTable);

                    SetTableColWidths(m_RecentRostersTable, colWidths);

                    m_RecentRostersTable.Redraw(
                                  new SPoint(Container.Location.X + horizontalMargin, Container.Location.Y + verticalMargin),
                                  new SSize(Container.Width, m_RecentRostersTable.TableHeight));
                    verticalMargin += m_RecentRostersTable.TableHeight + padding;
                }

                if (m_StartupControlsPanel != null)
                {
                    SimpleThickness originalMargin = m_StartupControlsPanel.Margin;
                    // The panel is pushed down by the cursor and inset on both sides only for the
                    // Redraw below. Because the margin is rebuilt from originalMargin each time,
                    // repeated draws do not keep adding offsets.
                    m_StartupControlsPanel.Margin = new SimpleThickness(
                        originalMargin.Left + horizontalMargin,
                        originalMargin.Top + verticalMargin,
                        originalMargin.Right + horizontalMargin,
                        originalMargin.Bottom);

                    AddChild(m_StartupControlsPanel);

                    // The cursor advances by the panel's height plus 10 so the separator line sits
                    // below the panel rather than over it.
                    verticalMargin += m_StartupControlsPanel.Height + 10;

                    m_StartupControlsPanel.Redraw(Container.Location, Container.Size);

                    //restore the margin so that the panel can be drawn in the right position
                    //when returning to this view
                    m_StartupControlsPanel.Margin = originalMargin;
                }

                // Horizontal line
                SPoint p1 = new SPoint(0, verticalMargin);
                // The line runs from the left edge to 80 units short of the right edge, at the
                // cursor's current y.
                SPoint p2 = new SPoint(Container.Width - 80, verticalMargin);
                DrawingHelper.DrawLine(dc, Theme.Current.HyperlinkPen, p1, p2);

                // The About link sits 10 below the line at x=80. Its Uri is passed to the
                // Navigator by OnHyperlinkClick.
                verticalMargin += 10;
                SimpleFormattedText aboutText = new SimpleFormattedText("About",
                    Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, fontSize,
                     0, SimpleTextTrimming.CharacterEllipsis, Int32.MaxValue, false);

                var SimpleTextHyperlink = new SimpleTextHyperlink(aboutText, "zenrobex://aboutDialog",
                                                       Theme.Current.HyperlinkPen.Brush)
                { Margin = new SimpleThickness(80, verticalMargin, 0, 0) };
                SimpleTextHyperlink.MouseDown += OnHyperlinkClick;
                AddChild(SimpleTextHyperlink);
                SimpleTextHyperlink.Redraw(Container.Location, Container.Size);

                // The context is closed only after the last line is drawn, since everything drawn
                // into dc belongs to this single visual.
                dc.Close();

                AddDrawingVisual(qualityVisualWrapper, 0);
            }
        }

        /// <summary>
        /// Returns a fixed 800x230 container holding two stacked 300-wide bordered boxes: one with
        /// two example-file links, and one with help text and a further link. The boxes are placed
        /// using a running verticalMargin.
        /// </summary>
        SimplePanel GetStartupPanel()
        {
            var horizontalMargin = 4.0d;
            var verticalMargin = 2.0d;

            var container = new SimplePanel
            {
                Width = 800,
                Height = 230,
                Margin = new SimpleThickness(0, 0, 0, 0),
                VerticalAlignment = SimpleVerticalAlignment.Top,
                HorizontalAlignment = SimpleHorizontalAlignment.Stretch,
            };

            // On a dark theme the box uses the table header colour; otherwise it uses the status
            // bar brush. The same choice is made for table headers in GetRecentRostersTable.
            SBrush surfaceBrush = (Theme.Current.DarkBackground) ?
                    new SSolidColorBrush(Theme.Current.TblHeaderBackgroundColor) : Theme.Current.StatusbarBackground;

            var backgroundPanel = new SimplePanel
            {
                Background = surfaceBrush
            };

            var resultsSetBorder = new SimpleBorder
            {
                BorderStyle = BorderStyle.Single,
                Thickness = SimpleGraphicsInterface.PixelWidth,
                Padding = new SimpleThickness(0),
                BorderBrush = Theme.Current.DarkBackground ? SBrushes.Gray : SBrushes.LightGray,
                VerticalAlignment = SimpleVerticalAlignment.Top,
                HorizontalAlignment = SimpleHorizontalAlignment.Stretch,
                Margin = new SimpleThickness(0, verticalMargin, 0, 0),
                Width = 300,
                Height = 78,
                Child = backgroundPanel
            };

            container.AddChild(resultsSetBorder);

            backgroundPanel.AddChild(new SimpleLabel()
            {
                Text = "ScheduleSolver example problem (pre-defined shifts) :",
                Margin = new SimpleThickness(horizontalMargin, verticalMargin, 0, 0),
                FontSize = 11
            });
            // Cursor trace from 2: the label sits at 2, the link at 18, the second label at 42 and
            // its link at 58, which leaves 90. The second box therefore starts at 90, 10 below the
            // first box's bottom edge at 2+78 = 80.
            verticalMargin += 16;

            // The last constructor argument here is 1, unlike the Int32.MaxValue used for the
            // headings in OnDraw.
            SimpleFormattedText linkTxt = new SimpleFormattedText(
                "ScheduleSolverExample.xml", Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 12,
                0, SimpleTextTrimming.CharacterEllipsis, 1, false);
            var SimpleTextHyperlink = new SimpleTextHyperlink(linkTxt, "",
                                                    Theme.Current.HyperlinkPen.Brush)
            { Margin = new SimpleThickness(horizontalMargin + 4, verticalMargin, 0, 0) };

            SimpleTextHyperlink.MouseDown += async (o, e) =>
            {
            };

            backgroundPanel.AddChild(SimpleTextHyperlink);
            verticalMargin += 24;

            backgroundPanel.AddChild(new SimpleLabel()
            {
                Text = "ShiftSolver example problem (planning horizon split into short time intervals e.g. 15 mins) :",
                Margin = new SimpleThickness(horizontalMargin, verticalMargin, 0, 0),
                FontSize = 11
            });
            verticalMargin += 16;

            linkTxt = new SimpleFormattedText(
                "ShiftSolverExample.xml", Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 12,
                0, SimpleTextTrimming.CharacterEllipsis, 1, false);

            SimpleTextHyperlink = new SimpleTextHyperlink(linkTxt, "",
                                                    Theme.Current.HyperlinkPen.Brush)
            { Margin = new SimpleThickness(horizontalMargin + 4, verticalMargin, 0, 0) };

            SimpleTextHyperlink.MouseDown += async (o, e) =>
            {
            };
            backgroundPanel.AddChild(SimpleTextHyperlink);
            verticalMargin += 32;

            var info = new SimpleLabel()
            {
                Trimming = SimpleTextTrimming.CharacterEllipsis,
                Foreground = Theme.Current.ForegroundBrush,
                FontSize = 11,
                Margin = new SimpleThickness(4),
                Typeface = Theme.Current.DefaultGlyphTypeface,
                MaxLineCount = Int32.MaxValue,
                TrimTextToFitContainer = false
            };

            // The text uses explicit Environment.NewLine breaks, and MaxLineCount is set to
            // Int32.MaxValue with trimming-to-fit off, so every line is laid out.
            info.Text = "RosterViewerWeb is a beta product. For more features and better solver performance, use the " + Environment.NewLine +
                         "desktop version of RosterViewer available from the demo section of our website." + Environment.NewLine + Environment.NewLine +
                         "To open problem files, use the File->Open option from the menu bar, or drag and drop a problem" + Environment.NewLine +
                         "XML file onto the app. To open a solution XML file, drag and drop both the solution XML file and" + Environment.NewLine +
                         "the corresponding problem XML file at the same time. Or select multiple files in the open file dialog" + Environment.NewLine +
                         "using File->Open." + Environment.NewLine + Environment.NewLine +
                         "More example problem files are available to download below:" + Environment.NewLine;

            var linkText = new SimpleFormattedText("More Examples",
                Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 12,
                0, SimpleTextTrimming.CharacterEllipsis, 1, false);

            // The top margin of 120 places this link inside the second box below the help text,
            // whose label starts at a 4-unit margin.
            SimpleTextHyperlink = new SimpleTextHyperlink(linkText, "",
                                                        Theme.Current.HyperlinkPen.Brush)
            { Margin = new SimpleThickness(8, 120, 0, 0) };

            SimpleTextHyperlink.MouseDown += (o, e) =>
            {
            };

            var backgroundPanel2 = new SimplePanel
            {
                Background = (Theme.Current.DarkBackground) ?
                   Theme.Current.BackgroundBrush : SBrushes.WhiteSmoke
            };

            backgroundPanel2.AddChild(info);
            backgroundPanel2.AddChild(SimpleTextHyperlink);

            // The second box is 140 high and starts at 90, so it ends at 230, matching the
            // container height.
            var resultsSetBorder2 = new SimpleBorder
            {
                BorderStyle = BorderStyle.Single,
                Thickness = SimpleGraphicsInterface.PixelWidth,
                Padding = new SimpleThickness(0),
                BorderBrush = Theme.Current.DarkBackground ? SBrushes.Gray : SBrushes.LightGray,
                VerticalAlignment = SimpleVerticalAlignment.Top,
                HorizontalAlignment = SimpleHorizontalAlignment.Stretch,
                Margin = new SimpleThickness(0, verticalMargin, 0, 0),
                Width = 300,
                Height = 140,
                Child = backgroundPanel2
            };

            container.AddChild(resultsSetBorder2);

            return container;
        }

        /// <summary>
        /// Copies one width per array entry into the table's columns and sums them into TableWidth.
        /// The loop follows the array length, so the table needs at least that many columns; the
        /// tables here have two. Example: {230, 310} gives TableWidth 540.
        /// </summary>
        void SetTableColWidths(ReadOnlyTable _Table, double[] _ColWidths)
        {
            double totalWidth = 0;

            for (int i = 0; i < _ColWidths.Length; ++i)
            {
                TableColumn col = _Table.ColumnSet.Columns[i];
                col.Width = _ColWidths[i];
                totalWidth = totalWidth + col.Width;
            }

            // Column positions are cached by the table, so the cache is reset after the widths
            // change, before the new total is set.
            _Table.ResetColumnPositionCache();
            _Table.TableWidth = totalWidth;
        }

        /// <summary>
        /// Folds this table's column widths into the shared array, only ever raising entries, never
        /// lowering them. It runs after the table's first Redraw, so the widths it reads are the
        /// ones from that layout.
        /// </summary>
        void GetTableColWidths(ReadOnlyTable _Table, double[] _ColWidths /*out*/)
        {
            for (int i = 0; i < _ColWidths.Length; ++i)
            {
                // Content expansion is switched off once the widths have been measured, while the
                // widths set later by SetTableColWidths are applied.
                _Table.ColumnSet.Columns[i].ExpandToContentWidth = false; //<< important

                if (_ColWidths[i] < _Table.ColumnSet.Columns[i].Width)
                    _ColWidths[i] = _Table.ColumnSet.Columns[i].Width;
            }
        }

        /// <summary>
        /// Builds an unpositioned two-column table (Name, File), with both columns starting at 200
        /// wide and expanding to fit content. It adds one row per roster: a clickable file name,
        /// then the shortened full path.
        /// </summary>
        ReadOnlyTable GetRecentRostersTable(List<RecentInstance> _RecentRosters)
        {
            DefaultTheme theme = Theme.Current;
            TextTableDataSource dataSource = new TextTableDataSource(
                new TableColumn("Name", 200, 0){
                    ExpandToContentWidth = true,
                    DefaultHeaderAlignment = ColumnHorizontalAlignment.Center
                },
                new TableColumn("File", 200, 1) {
                    ExpandToContentWidth = true,
                    DefaultHeaderAlignment = ColumnHorizontalAlignment.Center

                });

            // Only the link cell gets this style; the File cell uses the table's default body
            // style.
            CellStyle linkStyle = new CellStyle()
            {
                BackgroundColor = theme.BackgroundBrushColor,
                ForegroundPen = theme.HyperlinkPen,
                TextUnderline = false
            };

            for (var i = 0; i < _RecentRosters.Count; ++i)
            {
                RecentInstance roster = _RecentRosters[i];
                // Only the last path segment is shown in the link, e.g. a full path ending in
                // week1.xml shows as week1.xml.
                var fileName = Path.GetFileName(roster.FileName);
                // The full FileName is appended after name=, so OnTableLinkClick passes the
                // navigator the complete path of the file to reopen.
                var fileLink = "zenrobex://openExistingRoster/?name=" +
                               roster.FileName;

                var link = new TableHyperlink(fileName, fileLink);
                link.Click += OnTableLinkClick;

                var row = dataSource.bodyRowSet.AddRow(
                    new ContentAndStyle(new CellContent(CellContent.ContentType.ClickableText, link), linkStyle),

                    new ContentAndStyle(MiscUtilities.ShortenPath(roster.FileName))
                );
            }

            ReadOnlyTable table = new ReadOnlyTable(dataSource);

            // Columns can be resized by the user, and the table does not stretch them to fill the
            // container, so the merged widths keep their values.
            table.ColumnsResizable = true;
            table.ResizeColumnsToFillContainer = false;

            table.Header.ForegroundBrush = theme.ForegroundBrush;

            table.Header.BackgroundExternalBrush = theme.BackgroundBrush;
            table.Header.BackgroundExternalBrush = SBrushes.Transparent;
            table.Header.ColumnHeaderHighlightBackgroundBrush =
                                            theme.ColumnHeaderHighlightBackgroundBrush;
            table.Header.ColumnHeaderHighlightForegroundBrush =
                                            theme.ColumnHeaderHighlightForegroundBrush;
            table.Header.ColumnPen = theme.TblInternalBorderPen;
            table.Header.RowPen = theme.TblHeaderBorderPen;

            table.Body.BackgroundExternalBrush = theme.BackgroundBrush;
            table.Body.BackgroundExternalBrush = SBrushes.Transparent;
            table.Body.BackgroundInternalBrush = theme.BackgroundBrush;
            table.Body.ForegroundBrush = theme.ForegroundBrush;
            table.Body.ColumnPen = theme.TblInternalBorderPen;
            table.Body.RowPen = theme.TblRowPen;
            table.Body.HighlightPen = theme.HighlightBorderPen;
            table.Body.RowHighlightBrush = theme.HighlightBrush;

            // The header background follows the same dark-theme rule as the boxes in
            // GetStartupPanel.
            SBrush tableHeaderBrush = (Theme.Current.DarkBackground) ?
                    new SSolidColorBrush(Theme.Current.TblHeaderBackgroundColor) : Theme.Current.StatusbarBackground;

            table.Header.BackgroundInternalBrush = tableHeaderBrush;

            return table;
        }

        /// <summary>
        /// The handler casts sender directly, so it must only be attached to TableHyperlink
        /// instances, as GetRecentRostersTable does. Being async void, any failure in NavigateTo is
        /// not returned to the caller.
        /// </summary>
        async void OnTableLinkClick(object sender, SimpleRoutedEventArgs e)
        {
            var link = (TableHyperlink)sender;
            await RosterViewerWindow.Navigator.NavigateTo(link.Uri);
        }

        /// <summary>
        /// The handler casts sender to SimpleTextHyperlink, so it may only be attached to that
        /// type, as the About link in OnDraw is. It forwards the link's Uri to the Navigator the
        /// same way as OnTableLinkClick.
        /// </summary>
        async void OnHyperlinkClick(object sender, SimpleRoutedEventArgs e)
        {
            var link = (SimpleTextHyperlink)sender;
            await RosterViewerWindow.Navigator.NavigateTo(link.Uri);
        }
    }
}
