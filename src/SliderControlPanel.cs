/*
 * Builds a two-tab Eto panel inside Rhino that turns selected curves into swept solid members and
 * selected single surfaces into thickened solids, and writes section, material and element
 * metadata onto both the new solids and their source objects. On the Lines tab, dropdown handlers
 * keep the chosen profile in cached fields, and BakeGeometry reads those fields rather than the
 * dropdowns. Each bake converts millimetre inputs to model units and builds geometry object by
 * object. It places each result on a layer mirrored under a "Rendered" parent, binds an
 * object-level material, and wraps all changes in one undo record. The Surfaces tab follows the
 * same layer, material and undo path through BakeSurfaceGeometry, and takes its offset direction
 * from the face normal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using StructLab.Geometry;
using StructLab.Models;
using StructLab.Services;
using Alignment = StructLab.Geometry.Alignment;
using Font = Eto.Drawing.Font;

namespace StructLab
{
    /// <summary>
    /// GuidAttribute fixes Type.GUID for this panel class to the literal value, so the type keeps
    /// the same identity from one build to the next.
    /// </summary>
    [Guid("b7e2c6e2-1c2a-4e2e-9b7a-2e1c2a4e2e9b")]
    public class SliderControlPanel : Panel
    {
        /// <summary>
        /// Light grey behind the whole panel, applied once in the constructor.
        /// </summary>
        private readonly Color _bg = Color.FromArgb(245, 245, 245, 255);
        /// <summary>
        /// Accent colour used both behind the row labels built by MakeLabel and for the two tab
        /// titles.
        /// </summary>
        private readonly Color _labelBg = Color.FromArgb(240, 77, 34, 255);
        private readonly Color _labelFg = Colors.White;
        /// <summary>
        /// Dark fill given to every TextBox and DropDown, paired with white text.
        /// </summary>
        private readonly Color _inputBg = Color.FromArgb(96, 96, 96, 255);
        /// <summary>
        /// Gap between cells, shared by both tab layouts.
        /// </summary>
        private readonly Size _spacing = new Size(8, 6);

        /// <summary>
        /// Fixed width of every left-hand label from MakeLabel, which keeps the input column lined
        /// up from row to row.
        /// </summary>
        private const int LeftColWidth = 140;
        /// <summary>
        /// Height shared by labels, text boxes and dropdowns so the two cells of each row match.
        /// </summary>
        private const int ControlHeight = 22;

        /// <summary>
        /// Lines tab layout. It is null until the constructor assigns it, which is why
        /// UpdateDimensionVisibility uses a null-conditional Invalidate.
        /// </summary>
        private DynamicLayout _main;

        // Lines tab controls
        private DropDown _shapeDD;
        private DropDown _materialDD;

        // Width, height and diameter controls (visibility depends on the section shape)
        private TextBox _wBox, _hBox, _dBox;
        /// <summary>
        /// The labels are kept as fields because UpdateDimensionVisibility hides and shows each one
        /// together with its box.
        /// </summary>
        private Label _wLbl, _hLbl, _dLbl;
        /// <summary>
        /// The selected text goes to ParseAlignment for I-sections and hollow rectangles. For
        /// circles, rectangles and CHS tubes it goes straight to GetAlignmentOffsetVector.
        /// </summary>
        private DropDown _alignmentDD;

        // Structural profile controls for Lines
        private Label _profTypeLbl;
        private DropDown _profTypeDD;
        private Label _profSizeLbl;
        private DropDown _profSizeDD;
        /// <summary>
        /// Copy of the catalog I-section built in OnProfileSizeChanged. It is null whenever the
        /// type is RHS, SHS or CHS or the lookup finds nothing, and BakeGeometry refuses to bake an
        /// I-section while it is null.
        /// </summary>
        private HeaProfile _currentProfile;

        // Element type controls for Lines
        private DropDown _elementTypeDD;
        /// <summary>
        /// Its DataStore is swapped for the matching name list whenever _elementTypeDD changes.
        /// </summary>
        private DropDown _elementNameDD;

        // Surfaces tab controls
        private DynamicLayout _surfMain;
        /// <summary>
        /// Thickness in millimetres, kept as text and parsed with the invariant culture only when
        /// the Surfaces bake runs.
        /// </summary>
        private TextBox _wallThkBox;
        private DropDown _surfMaterialDD;
        /// <summary>
        /// Offers only Centered, Top and Bottom, which ParseSurfaceAlignmentMode turns into an
        /// AlignmentMode.
        /// </summary>
        private DropDown _surfAlignmentDD;
        private DropDown _surfElementTypeDD;
        private DropDown _surfElementNameDD;

        // Selected profile type for ProfileCatalogProvider
        private string _selectedProfileType = "HEA";
        
        // Selected profile for RHS/SHS
        private RhsProfile _currentRhsProfile;
        /// <summary>
        /// OnProfileSizeChanged leaves at most one of _currentRhsProfile and this field non-null,
        /// so BakeGeometry can pass whichever is set to the hollow-section builder.
        /// </summary>
        private RhsProfile _currentShsProfile;

        /// <summary>
        /// Builds both tabs and wires the dropdown handlers. If any step throws, it falls back to
        /// an error view, so the panel does not open blank.
        /// </summary>
        public SliderControlPanel()
        {
            // The element type map below is captured by both SelectedIndexChanged handlers, so it
            // stays alive as long as the panel does.
            try
            {
                // Element type to names mapping
                var elementTypeToNames =
                    new Dictionary<string, List<string>>
                    {
                        {
                            "Column", new List<string>
                            {
                                "Column",
                                "Post"
                            }
                        },
                        {
                            "Beam", new List<string>
                            {
                                "Beam",
                                "Rafter",
                                "Purlin",
                                "Stringer",
                                "Transfer Beam",
                                "Girder"
                            }
                        },
                        {
                            "Brace", new List<string>
                            {
                                "Brace",
                                "Cross-brace (X-brace)",
                                "K-brace",
                                "Cable brace",
                                "Rod brace"
                            }
                        },
                        {
                            "Truss", new List<string>
                            {
                                "Roof Truss",
                                "Floor Truss",
                                "Transfer Truss",
                                "Space Frame"
                            }
                        },
                        {
                            "Floor / Slab", new List<string>
                            {
                                "Suspended Slab",
                                "Composite Slab",
                                "Precast Slab",
                                "Voided Slab",
                                "Transfer Slab",
                                "Roof Slab",
                                "Roof Panel"
                            }
                        },
                        {
                            "Wall", new List<string>
                            {
                                "Shear Wall",
                                "Core Wall",
                                "Load-Bearing Wall"
                            }
                        },
                        {
                            "Foundation", new List<string>
                            {
                                "Foundation Beam",
                                "Pad Footing",
                                "Strip Footing",
                                "Raft Foundation",
                                "Pile",
                                "Pile Cap",
                                "Retaining Wall"
                            }
                        },
                        {
                            "Shell / Mesh", new List<string>
                            {
                                "Free-form Shell",
                                "Tensile Membrane"
                            }
                        }
                    };
                // LINES TAB

                _main = new DynamicLayout { Padding = new Padding(20), Spacing = _spacing };
                BackgroundColor = _bg;

                // The title takes the family of the system bold font at 16 points and the same
                // accent colour as the labels.
                _main.Add(new Label { Text = "Line Modeller", Font = new Font(SystemFonts.Bold().FamilyName, 16, FontStyle.Bold), TextAlignment = TextAlignment.Left, TextColor = _labelBg });

                // Element Type dropdown (first)
                _elementTypeDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                // Both element-type dropdowns list the map's keys in the order they were added
                // above, and the hard-coded SelectedIndex values pick by that position.
                _elementTypeDD.DataStore = elementTypeToNames.Keys;
                _elementTypeDD.SelectedIndex = 1; // Beam
                
                // Element Name dropdown (second)
                _elementNameDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                // The name list is seeded from the key just selected. With index 1 this is the six
                // beam names, and index 0 below picks "Beam".
                _elementNameDD.DataStore = elementTypeToNames[_elementTypeDD.SelectedValue as string];
                _elementNameDD.SelectedIndex = 0; // First element for Beam
                
                // Update element name list when element type changes
                _elementTypeDD.SelectedIndexChanged += (s, e) =>
                {
                    var selected = _elementTypeDD.SelectedValue as string;
                    // The guard leaves the name list unchanged when the type selection is cleared
                    // or matches no key, instead of indexing the map with null.
                    if (selected != null && elementTypeToNames.ContainsKey(selected))
                    {
                        _elementNameDD.DataStore = elementTypeToNames[selected];
                        // Resetting to the first name means a type change always leaves a name
                        // selected; switching to "Brace" selects "Brace", and switching to "Truss"
                        // selects "Roof Truss".
                        _elementNameDD.SelectedIndex = 0;
                    }
                };
                
                _main.AddRow(MakeLabel("Element Type"), _elementTypeDD);
                _main.AddRow(MakeLabel("Element Name"), _elementNameDD);

                // Order matters here. The shape dropdown must exist before the dimension and
                // profile rows, so that IsCircular and IsStructural have a value to read during
                // their visibility passes.
                AddShapeDropdown("Section shape");
                AddDimensionRows();
                AddStructuralProfileRows();
                // Runs again once the profile rows exist. The pass inside AddDimensionRows ran
                // while those row fields were still null and skipped them.
                UpdateDimensionVisibility();

                AddAlignmentDropdown("Alignment");
                AddMaterialDropdown("Material");

                // Empty panel of fixed height used as a spacer; the null second cell takes the
                // spare width.
                _main.AddRow(new Panel { Height = 8 }, null);

                var bakeBtn = new Button
                {
                    Text = "Bake Geometry",
                    BackgroundColor = Color.FromArgb(30, 30, 30, 255),
                    TextColor = Colors.White,
                    Width = 120,
                    Height = 44
                };
                // The click handler reads every input at click time. Apart from the cached profile
                // fields, nothing is stored when an input changes.
                bakeBtn.Click += (s, e) => BakeGeometry();
                _main.AddRow(bakeBtn, null);

                // A null entry takes up the spare height, so the rows stay packed at the top when
                // the panel is taller than its content.
                _main.Add((Control)null);

                // SURFACE TAB

                _surfMain = new DynamicLayout { Padding = new Padding(20), Spacing = _spacing };
                _surfMain.Add(new Label { Text = "Surface Modeller", Font = new Font(SystemFonts.Bold().FamilyName, 16, FontStyle.Bold), TextAlignment = TextAlignment.Left, TextColor = _labelBg });
                
                // Surface Element Type dropdown (first)
                _surfElementTypeDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                _surfElementTypeDD.DataStore = elementTypeToNames.Keys;
                _surfElementTypeDD.SelectedIndex = 4; // Floor / Slab
                
                // Surface Element Name dropdown (second)
                _surfElementNameDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                // Same seeding as on the Lines tab. With "Floor / Slab" selected, this list holds
                // seven names and index 0 picks "Suspended Slab".
                _surfElementNameDD.DataStore = elementTypeToNames[_surfElementTypeDD.SelectedValue as string];
                _surfElementNameDD.SelectedIndex = 0; // First element for Floor / Slab
                
                // Update element name list when element type changes
                _surfElementTypeDD.SelectedIndexChanged += (s, e) =>
                {
                    var selected = _surfElementTypeDD.SelectedValue as string;
                    // Same guard as the Lines handler: a null or unknown key leaves the surface
                    // name list untouched.
                    if (selected != null && elementTypeToNames.ContainsKey(selected))
                    {
                        _surfElementNameDD.DataStore = elementTypeToNames[selected];
                        _surfElementNameDD.SelectedIndex = 0;
                    }
                };
                
                _surfMain.AddRow(MakeLabel("Element Type"), _surfElementTypeDD);
                _surfMain.AddRow(MakeLabel("Element Name"), _surfElementNameDD);
                _surfMain.AddRow(new Panel { Height = 8 }, null);
                
                // Thickness
                var thkLbl = MakeLabel("Thickness (mm)");
                // Default thickness is 200 mm. BakeSurfaceGeometry rejects text that does not
                // parse, and any value that is zero or negative.
                _wallThkBox = new TextBox { Text = "200", Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                _surfMain.AddRow(thkLbl, _wallThkBox);

                // Material
                _surfMaterialDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                // These names are written unchanged into the Material user string, and are the
                // text passed to MaterialLoader.FindBestRmtlPath when a bake picks a render
                // material.
                _surfMaterialDD.DataStore = new[]
                {
                    "Solid Timber C14", "Solid Timber C16", "Solid Timber C18", "Solid Timber C22",
                    "Solid Timber C24", "Solid Timber C27", "Solid Timber C30", "Solid Timber C35",
                    "Solid Timber C40", "Solid Timber C50", "Glulam GL24c", "Glulam GL24h", "Glulam GL28c",
                    "Glulam GL28h", "Glulam GL32c",
                    "Glulam GL32h", "Glulam GL36c", "Glulam GL36h", "Baubuche GL75h", "LVL Kerto-S",
                    "LVL Kerto-Q", "CLT (C24)",
                    "OSB/3", "OSB/4", "Concrete C20/25", "Concrete C25/30", "Concrete C30/37",
                    "Concrete C35/45",
                    "Concrete C40/50", "Concrete C45/55", "Concrete C50/60", "Steel S235", "Steel S275",
                    "Steel S355",
                    "Steel S450"
                };
                // Index 11 selects "Glulam GL24h", the same default as the Lines tab material
                // list.
                _surfMaterialDD.SelectedIndex = 11;
                _surfMain.AddRow(MakeLabel("Material"), _surfMaterialDD);
                _surfMain.AddRow(new Panel { Height = 8 }, null);
                
                // Alignment
                _surfAlignmentDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
                // After trimming and lower-casing, these three strings are exactly what
                // ParseSurfaceAlignmentMode recognises.
                _surfAlignmentDD.DataStore = new[]
                {
                    "Centered", "Top", "Bottom"
                };
                _surfAlignmentDD.SelectedIndex = 0;
                _surfMain.AddRow(MakeLabel("Alignment"), _surfAlignmentDD);

                _surfMain.AddRow(new Panel { Height = 8 }, null);

                var bakeSurfBtn = new Button
                {
                    Text = "Bake Geometry",
                    BackgroundColor = Color.FromArgb(30, 30, 30, 255),
                    TextColor = Colors.White,
                    Width = 120,
                    Height = 44
                };
                bakeSurfBtn.Click += (s, e) => BakeSurfaceGeometry();
                _surfMain.AddRow(bakeSurfBtn, null);
                _surfMain.Add((Control)null);

                // Tabs
                var tabs = new TabControl();
                
                // Wrap panels with StackLayout
                var linesContent = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items = { _main }
                };
                
                // Each tab's layout is wrapped in a vertical StackLayout before it becomes the
                // page content.
                var surfContent = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items = { _surfMain }
                };
                
                // The order pages are added sets the tab order: Lines first, Surfaces second.
                tabs.Pages.Add(new TabPage { Text = "Lines", Content = linesContent });
                tabs.Pages.Add(new TabPage { Text = "Surfaces", Content = surfContent });

                // Set panel root content and size
                Content = tabs;

                // Enforce a preferred compact size
                MinimumSize = new Size(450, 350);
                // Minimum and current size are both 450 by 350, so the panel starts at its
                // smallest allowed size.
                Size = new Size(450, 350);

                // Try to resize the parent window after the control has been attached.
                // Use AsyncInvoke to avoid firing during construction.
                Eto.Forms.Application.Instance.AsyncInvoke(() =>
                {
                    // AsyncInvoke runs this after the constructor returns, once ParentWindow can
                    // be set. Errors here only reach the command line and leave the panel as
                    // built.
                    try
                    {
                        // Only a Form parent is resized. Any other parent, or none yet, leaves the
                        // window size alone.
                        if (ParentWindow is Form f)
                        {
                            try
                            {
                                f.ClientSize = new Size(450, 350);
                            }
                            catch (System.NotImplementedException)
                            {
                                // A host that throws NotImplementedException for ClientSize gets
                                // this note instead of the general failure message below.
                                RhinoApp.WriteLine("Parent window does not implement ClientSize on this host. Skipping resize.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RhinoApp.WriteLine("Failed to resize parent window: " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                // Writes the whole exception, including its stack trace, to the command line; the
                // fallback label below points the user there.
                RhinoApp.WriteLine("SliderControlPanel init error: " + ex);

                // Fallback UI to avoid a blank panel
                var errorLabel = new Label
                {
                    Text = "Failed to load panel. See Rhino command line for details.",
                    TextColor = Colors.Red
                };

                var resourcesButton = new Button
                {
                    Text = "List Embedded Resources"
                };
                // Lets the user print the catalog's embedded resource list from the fallback view,
                // which shows what the catalog could find when loading failed.
                resourcesButton.Click += (s, e) => ProfileCatalogProvider.PrintEmbeddedResources();

                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Items =
                    {
                        errorLabel,
                        resourcesButton
                    }
                };
            }
        }

        /// <summary>
        /// Builds the coloured left-column label used in every row. The four leading spaces indent
        /// the text from the label's edge, and the fixed width and height align it with its input.
        /// </summary>
        private Label MakeLabel(string text)
        {
            return new Label
            {
                Text = "    " + text,
                BackgroundColor = _labelBg,
                TextColor = _labelFg,
                Width = LeftColWidth,
                Height = ControlHeight
            };
        }

        /// <summary>
        /// Adds the section-shape row. Its change handler only toggles which input rows are
        /// visible; the shape itself is read again at bake time by IsCircular and IsStructural.
        /// </summary>
        private void AddShapeDropdown(string label)
        {
            _shapeDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            // IsCircular and IsStructural match these strings by substring. "Rectangular" is
            // whatever matches neither.
            _shapeDD.DataStore = new[] { "Rectangular", "Circular", "Structural Profile" };
            _shapeDD.SelectedIndex = 0;
            _shapeDD.SelectedIndexChanged += (s, e) => UpdateDimensionVisibility();
            _main.AddRow(MakeLabel(label), _shapeDD);
        }

        /// <summary>
        /// Adds the profile type and size rows and fills the size list for the default "HEA" type.
        /// It then hides both rows until Structural Profile is chosen as the shape.
        /// </summary>
        private void AddStructuralProfileRows()
        {
            // Profile Type dropdown
            _profTypeLbl = MakeLabel("Profile Type");
            _profTypeDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            _profTypeDD.DataStore = new[] { "HEA", "HEB", "HEM", "IPE", "RHS", "SHS", "CHS" };
            // Index 0 is "HEA", which matches the initial _selectedProfileType, so the first size
            // fill agrees with what the dropdown shows.
            _profTypeDD.SelectedIndex = 0;
            _profTypeDD.SelectedIndexChanged += (s, e) =>
            {
                // The type is copied into _selectedProfileType before the sizes are refilled,
                // because UpdateProfileSizeOptions, OnProfileSizeChanged and BakeGeometry all read
                // the field, not the dropdown. A cleared selection falls back to "HEA".
                _selectedProfileType = _profTypeDD.SelectedValue as string ?? "HEA";
                UpdateProfileSizeOptions();
            };
            _main.AddRow(_profTypeLbl, _profTypeDD);

            // Profile Size dropdown
            _profSizeLbl = MakeLabel("Profile Size");
            _profSizeDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            // Attached before the first fill, so setting SelectedIndex inside
            // UpdateProfileSizeOptions can already refresh the cached profile.
            _profSizeDD.SelectedIndexChanged += (s, e) => OnProfileSizeChanged();
            _main.AddRow(_profSizeLbl, _profSizeDD);

            // Initial populate + preselect
            UpdateProfileSizeOptions();

            // Hide by default; will show when Structural Profile is selected
            _profTypeLbl.Visible = false;
            // Hidden here as well as by UpdateDimensionVisibility; the later call in the
            // constructor sets the final state from the shape dropdown.
            _profTypeDD.Visible = false;
            _profSizeLbl.Visible = false;
            _profSizeDD.Visible = false;
        }

        /// <summary>
        /// Refills the size dropdown for _selectedProfileType, preselects an entry, then refreshes
        /// the cached profile. RHS, SHS and CHS names come from the catalog and select their first
        /// entry. HEA, HEB, HEM and IPE use fixed lists that preselect the 200 size. An empty
        /// catalog list leaves nothing selected, which OnProfileSizeChanged turns into all cached
        /// profiles being cleared. A type that matches no branch keeps the old list.
        /// </summary>
        private void UpdateProfileSizeOptions()
        {
            IList<string> names;

            if (string.Equals(_selectedProfileType, "RHS", StringComparison.OrdinalIgnoreCase))
            {
                // The null-conditional and the fallback give an empty list when the RHS catalog is
                // absent, so the count check logs it and prints the embedded resources.
                names = ProfileCatalogProvider.Rhs?.Names() ?? new List<string>();
                if (names == null || names.Count == 0)
                {
                    RhinoApp.WriteLine("[RHS] No names returned from catalog.");
                    ProfileCatalogProvider.PrintEmbeddedResources();
                }

                _profSizeDD.DataStore = names;
                // Index -1 clears the selection for an empty list instead of selecting an entry
                // that does not exist.
                _profSizeDD.SelectedIndex = (names != null && names.Count > 0) ? 0 : -1;
            }
            else if (string.Equals(_selectedProfileType, "SHS", StringComparison.OrdinalIgnoreCase))
            {
                names = ProfileCatalogProvider.Shs?.Names() ?? new List<string>();
                if (names == null || names.Count == 0)
                {
                    RhinoApp.WriteLine("[SHS] No names returned from catalog.");
                    ProfileCatalogProvider.PrintEmbeddedResources();
                }

                _profSizeDD.DataStore = names;
                _profSizeDD.SelectedIndex = (names != null && names.Count > 0) ? 0 : -1;
            }
            else if (string.Equals(_selectedProfileType, "HEA", StringComparison.OrdinalIgnoreCase))
            {
                // OnProfileSizeChanged looks these names up by their text in the catalog. A name
                // the catalog lacks leaves _currentProfile null, and BakeGeometry then aborts.
                names = new List<string>
                {
                    "HEA 100","HEA 120","HEA 140","HEA 160","HEA 180","HEA 200","HEA 220","HEA 240","HEA 260",
                    "HEA 280","HEA 300","HEA 320","HEA 340","HEA 360","HEA 400","HEA 450","HEA 500","HEA 550",
                    "HEA 600","HEA 650","HEA 700","HEA 800","HEA 900","HEA 1000"
                };
                _profSizeDD.DataStore = names;
                _profSizeDD.SelectedIndex = 5; // HEA 200 preselected
            }
            else if (string.Equals(_selectedProfileType, "HEB", StringComparison.OrdinalIgnoreCase))
            {
                names = new List<string>
                {
                    "HEB 100","HEB 120","HEB 140","HEB 160","HEB 180","HEB 200","HEB 220","HEB 240","HEB 260",
                    "HEB 280","HEB 300","HEB 320","HEB 340","HEB 360","HEB 400","HEB 450","HEB 500","HEB 550",
                    "HEB 600","HEB 650","HEB 700","HEB 800","HEB 900","HEB 1000"
                };
                _profSizeDD.DataStore = names;
                _profSizeDD.SelectedIndex = 5; // HEB 200 preselected
            }
            else if (string.Equals(_selectedProfileType, "HEM", StringComparison.OrdinalIgnoreCase))
            {
                names = new List<string>
                {
                    "HEM 100","HEM 120","HEM 140","HEM 160","HEM 180","HEM 200","HEM 220","HEM 240","HEM 260",
                    "HEM 280","HEM 300","HEM 320","HEM 340","HEM 360","HEM 400","HEM 450","HEM 500","HEM 550",
                    "HEM 600","HEM 650","HEM 700","HEM 800","HEM 900","HEM 1000"
                };
                _profSizeDD.DataStore = names;
                _profSizeDD.SelectedIndex = 5; // HEM 200 preselected
            }
            else if (string.Equals(_selectedProfileType, "IPE", StringComparison.OrdinalIgnoreCase))
            {
                names = new List<string>
                {
                    "IPE 80","IPE 100","IPE 120","IPE 140","IPE 160","IPE 180","IPE 200","IPE 220","IPE 240",
                    "IPE 270","IPE 300","IPE 330","IPE 360","IPE 400","IPE 450","IPE 500","IPE 550","IPE 600"
                };
                _profSizeDD.DataStore = names;
                _profSizeDD.SelectedIndex = 6; // IPE 200 preselected
            }
            else if (string.Equals(_selectedProfileType, "CHS", StringComparison.OrdinalIgnoreCase))
            {
                // CHS sizes come from the catalog like RHS and SHS, but no profile object is
                // cached for them; BakeGeometry looks the selected name up again.
                names = ProfileCatalogProvider.Chs?.Names() ?? new List<string>();
                if (names == null || names.Count == 0)
                {
                    RhinoApp.WriteLine("[CHS] No names returned from catalog.");
                    ProfileCatalogProvider.PrintEmbeddedResources();
                }

                _profSizeDD.DataStore = names;
                _profSizeDD.SelectedIndex = (names != null && names.Count > 0) ? 0 : -1;
            }

            // Called explicitly so the cached profile follows the new list even when setting
            // SelectedIndex raised no change event. For example, moving from HEA to HEB selects
            // index 5 both times.
            OnProfileSizeChanged();
        }

        /// <summary>
        /// Turns the selected size name into the cached profile fields that BakeGeometry reads. RHS
        /// and SHS fill their own field. HEA, HEB, HEM and IPE look up a catalog SectionProfile and
        /// copy its dimensions into a new HeaProfile. CHS caches nothing. Afterwards at most one of
        /// the three fields is non-null, and an empty selection or a failed lookup clears all
        /// three.
        /// </summary>
        private void OnProfileSizeChanged()
        {
            // The null-conditional covers calls made before _profSizeDD has been created.
            var selected = _profSizeDD?.SelectedValue as string;
            if (string.IsNullOrWhiteSpace(selected))
            {
                _currentProfile = null;
                _currentRhsProfile = null;
                _currentShsProfile = null;
                return;
            }

            // Look up the actual profile from the catalog
            SectionProfile profile = null;
            // Both hollow fields are cleared before the lookup, so an earlier RHS or SHS choice
            // cannot survive a switch to another type.
            _currentRhsProfile = null;
            _currentShsProfile = null;
            // Falls back to "HEA" if the field is ever null, matching the initial dropdown
            // selection.
            var profileType = _selectedProfileType ?? "HEA";

            // A lookup that throws is logged and treated as not found; with profile still null,
            // the last branch then clears every field.
            try
            {
                if (profileType.Equals("RHS", StringComparison.OrdinalIgnoreCase))
                {
                    if (ProfileCatalogProvider.Rhs != null)
                    {
                        _currentRhsProfile = ProfileCatalogProvider.Rhs.TryGet(selected);
                    }
                }
                else if (profileType.Equals("SHS", StringComparison.OrdinalIgnoreCase))
                {
                    if (ProfileCatalogProvider.Shs != null)
                    {
                        _currentShsProfile = ProfileCatalogProvider.Shs.TryGet(selected);
                    }
                }
                else if (!profileType.Equals("CHS", StringComparison.OrdinalIgnoreCase))
                {
                    // Each I-section family is looked up in its own catalog, and HEA uses the
                    // provider's Instance; a null catalog leaves profile null.
                    if (profileType.Equals("HEA", StringComparison.OrdinalIgnoreCase))
                    {
                        if (ProfileCatalogProvider.Instance != null)
                            profile = ProfileCatalogProvider.Instance.TryGet(selected);
                    }
                    else if (profileType.Equals("HEB", StringComparison.OrdinalIgnoreCase))
                    {
                        if (ProfileCatalogProvider.Heb != null)
                            profile = ProfileCatalogProvider.Heb.TryGet(selected);
                    }
                    else if (profileType.Equals("HEM", StringComparison.OrdinalIgnoreCase))
                    {
                        if (ProfileCatalogProvider.Hem != null)
                            profile = ProfileCatalogProvider.Hem.TryGet(selected);
                    }
                    else if (profileType.Equals("IPE", StringComparison.OrdinalIgnoreCase))
                    {
                        if (ProfileCatalogProvider.Ipe != null)
                            profile = ProfileCatalogProvider.Ipe.TryGet(selected);
                    }
                }

            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Profile lookup failed: " + ex.Message);
            }

            // Update _currentProfile with the dimensions from the catalog profile
            if (_currentRhsProfile != null)
            {
                // RHS/SHS profiles are handled separately
                _currentProfile = null;
                _currentShsProfile = null;
            }
            else if (_currentShsProfile != null)
            {
                // SHS profiles are handled separately
                _currentProfile = null;
                _currentRhsProfile = null;
            }
            else if (profile != null)
            {
                // Dimensions are copied field by field into a HeaProfile, the type
                // GenerateHeaProfileCurve receives at bake time, whichever of the four families
                // they came from.
                _currentProfile = new HeaProfile
                {
                    Name = profile.Name,
                    H = profile.H,
                    B = profile.B,
                    Tw = profile.Tw,
                    Tf = profile.Tf,
                    R1 = profile.R1,
                    KgPerM = profile.KgPerM
                };
            }
            else
            {
                _currentProfile = null;
                _currentRhsProfile = null;
                _currentShsProfile = null;
            }
        }

        /// <summary>
        /// Adds the nine-way alignment row for the Lines tab. Its text is read at bake time and
        /// mapped by ParseAlignment or GetAlignmentOffsetVector.
        /// </summary>
        private void AddAlignmentDropdown(string label)
        {
            _alignmentDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            // Lower-cased, these are the strings ParseAlignment checks. "Centered" falls through
            // to its default, and GetAlignmentOffsetVector finds no direction word in it.
            _alignmentDD.DataStore = new[] { "Centered", "Top", "Bottom", "Left", "Right", "Top-Left", "Top-Right",
                    "Bottom-Left", "Bottom-Right" };
            _alignmentDD.SelectedIndex = 0;
            _main.AddRow(MakeLabel(label), _alignmentDD);
        }

        /// <summary>
        /// Adds width, height and diameter rows with defaults of 200, 300 and 200 mm, then applies
        /// visibility for the current shape.
        /// </summary>
        private void AddDimensionRows()
        {
            // Width (visible for rectangular)
            _wLbl = MakeLabel("Width (mm)");
            _wBox = new TextBox { Text = "200", Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            _main.AddRow(_wLbl, _wBox);

            // Height (visible for rectangular)
            _hLbl = MakeLabel("Height (mm)");
            _hBox = new TextBox { Text = "300", Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            _main.AddRow(_hLbl, _hBox);

            // Diameter (visible only when Circular is selected)
            _dLbl = MakeLabel("Diameter (mm)");
            _dBox = new TextBox { Text = "200", Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            _main.AddRow(_dLbl, _dBox);

            // At this point the profile row fields are still null, so this pass only sets the
            // dimension rows; the null checks in UpdateDimensionVisibility allow the early call.
            UpdateDimensionVisibility();
        }

        /// <summary>
        /// True when the shape text contains "circular" in any letter case. It is false when there
        /// is no dropdown or no selection.
        /// </summary>
        private bool IsCircular()
        {
            var v = _shapeDD?.SelectedValue as string;
            return v != null && v.IndexOf("circular", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same substring test for "structural profile". When this and IsCircular are both false,
        /// the section is treated as rectangular.
        /// </summary>
        private bool IsStructural()
        {
            var v = _shapeDD?.SelectedValue as string;
            return v != null && v.IndexOf("structural profile", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Shows exactly one input group for the chosen shape: width and height for rectangular,
        /// diameter for circular, profile type and size for structural. Every control is
        /// null-checked, so the method can run while the rows are still being built.
        /// </summary>
        private void UpdateDimensionVisibility()
        {
            bool circular = IsCircular();
            bool structural = IsStructural();
            bool rectangular = !circular && !structural;

            if (_wLbl != null) _wLbl.Visible = rectangular;
            if (_wBox != null) _wBox.Visible = rectangular;

            if (_hLbl != null) _hLbl.Visible = rectangular;
            if (_hBox != null) _hBox.Visible = rectangular;

            if (_dLbl != null) _dLbl.Visible = circular;
            if (_dBox != null) _dBox.Visible = circular;

            if (_profTypeLbl != null) _profTypeLbl.Visible = structural;
            if (_profTypeDD != null) _profTypeDD.Visible = structural;
            if (_profSizeLbl != null) _profSizeLbl.Visible = structural;
            if (_profSizeDD != null) _profSizeDD.Visible = structural;

            // Asks the layout to refresh after the visibility flips, so hidden rows stop taking
            // part in the display.
            _main?.Invalidate();
        }

        /// <summary>
        /// Adds the Lines tab material row with the same names and the same default as the Surfaces
        /// tab.
        /// </summary>
        private void AddMaterialDropdown(string label)
        {
            _materialDD = new DropDown { Height = ControlHeight, BackgroundColor = _inputBg, TextColor = Colors.White };
            _materialDD.DataStore = new[]
            {
                "Solid Timber C14", "Solid Timber C16", "Solid Timber C18", "Solid Timber C22",
                "Solid Timber C24", "Solid Timber C27", "Solid Timber C30", "Solid Timber C35",
                "Solid Timber C40", "Solid Timber C50", "Glulam GL24c", "Glulam GL24h", "Glulam GL28c", "Glulam GL28h", "Glulam GL32c",
                "Glulam GL32h", "Glulam GL36c", "Glulam GL36h", "Baubuche GL75h", "LVL Kerto-S", "LVL Kerto-Q", "CLT (C24)",
                "OSB/3", "OSB/4", "Concrete C20/25", "Concrete C25/30", "Concrete C30/37", "Concrete C35/45",
                "Concrete C40/50", "Concrete C45/55", "Concrete C50/60", "Steel S235", "Steel S275", "Steel S355",
                "Steel S450"
            };
            _materialDD.SelectedIndex = 11;
            _main.AddRow(MakeLabel(label), _materialDD);
        }

        /// <summary>
        /// Sweeps a section along every selected valid curve and adds each result as a new brep. It
        /// first checks the shape inputs, which are in millimetres, and scales them to model units.
        /// Then, inside one undo record, it finds or creates a destination layer under "Rendered",
        /// builds the brep for the chosen shape, tags the brep and its source curve with user
        /// strings, and binds a material. A curve whose build throws or yields null is skipped, and
        /// a dialog reports how many breps were added.
        /// </summary>
        private void BakeGeometry()
        {
            try
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc == null)
                    return;

                // Factor from millimetres to model units. In a model in metres it is 0.001, so a
                // 200 mm width becomes 0.2; in a millimetre model it is 1.
                double unitScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);

                bool isCircular = IsCircular();
                bool isStructural = IsStructural();

                // A null alignment text maps to Centered in ParseAlignment, and
                // GetAlignmentOffsetVector returns a zero offset for it as well.
                string align = _alignmentDD != null ? _alignmentDD.SelectedValue as string : "Centered";
                var alignment = ParseAlignment(align);

                double width = 0, height = 0, diameter = 0;

                // Structural sections are only checked here for an available profile. Their sizes
                // come from the catalog and are scaled later, inside the build.
                if (isStructural)
                {
                    if (_selectedProfileType.Equals("RHS", StringComparison.OrdinalIgnoreCase))
                    {
                        if (_currentRhsProfile == null)
                        {
                            RhinoApp.WriteLine("No RHS profile selected. Aborting bake.");
                            return;
                        }
                    }
                    else if (_selectedProfileType.Equals("SHS", StringComparison.OrdinalIgnoreCase))
                    {
                        if (_currentShsProfile == null)
                        {
                            RhinoApp.WriteLine("No SHS profile selected. Aborting bake.");
                            return;
                        }
                    }
                    else if (_selectedProfileType.Equals("CHS", StringComparison.OrdinalIgnoreCase))
                    {
                        var selectedChs = _profSizeDD != null ? _profSizeDD.SelectedValue as string : null;
                        // CHS has no cached profile, so the name is looked up here only to stop an
                        // empty or unknown selection before any undo record starts.
                        if (string.IsNullOrWhiteSpace(selectedChs) || ProfileCatalogProvider.Chs == null || ProfileCatalogProvider.Chs.TryGet(selectedChs) == null)
                        {
                            RhinoApp.WriteLine("No CHS profile selected. Aborting bake.");
                            return;
                        }
                    }
                    else if (_currentProfile == null)
                    {
                        RhinoApp.WriteLine("No HEA profile selected. Aborting bake.");
                        return;
                    }
                }
                else if (isCircular)
                {
                    // NumberStyles.Any with the invariant culture takes a point as decimal
                    // separator and a comma as group separator, so "12.5" gives 12.5 and "12,5"
                    // gives 125.
                    if (!double.TryParse(_dBox?.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out diameter) || diameter <= 0)
                    {
                        MessageBox.Show("Please enter a valid diameter (mm).", MessageBoxType.Warning);
                        return;
                    }

                    // Scaled in place, so from here on diameter is in model units; the metadata
                    // later divides by unitScale to report millimetres again.
                    diameter *= unitScale;  
                }
                else
                {
                    if (!double.TryParse(_wBox?.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out width) || width <= 0)
                    {
                        MessageBox.Show("Please enter a valid width (mm).", MessageBoxType.Warning);
                        return;
                    }

                    if (!double.TryParse(_hBox?.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out height) || height <= 0)
                    {
                        MessageBox.Show("Please enter a valid height (mm).", MessageBoxType.Warning);
                        return;
                    }

                    // Same in-place scaling; 200 by 300 mm in a metre model becomes 0.2 by 0.3.
                    width *= unitScale;
                    height *= unitScale;

                }


                // An empty string when nothing is chosen, so the Material user string is always
                // written.
                string material = (_materialDD != null && _materialDD.SelectedValue != null)
                    ? _materialDD.SelectedValue as string
                    : string.Empty;

                
                // Only objects whose geometry is a valid Curve are kept; anything else in the
                // selection is ignored.
                var selected = doc.Objects.GetSelectedObjects(false, false);
                var selectedCurves = new List<RhinoObject>();
                foreach (var r in selected)
                {
                    if (r != null && r.Geometry is Curve && r.Geometry.IsValid)
                        selectedCurves.Add(r);
                }

                // Checked before the undo record starts, so an empty selection leaves no empty
                // undo step.
                if (selectedCurves.Count == 0)
                {
                    MessageBox.Show("Please select one or more curves in Rhino and try again.", MessageBoxType.Information);
                    return;
                }

                uint undoRecord = 0;
                try
                {
                    // A return value of 0 means no record was started, which the finally block
                    // checks before closing it.
                    undoRecord = doc.BeginUndoRecord("Bake Geometry");

                    // Cache per-source-layer destination layers to avoid per-object layer explosions
                    var sourceLayerToDest = new Dictionary<int, int>();
                    // Counts only breps the document accepted, not curves processed.
                    int created = 0;

                    foreach (var obj in selectedCurves)
                    {
                        var rail = obj.Geometry as Curve;
                        if (rail == null) continue;

                        // --- Build mirrored layer under "Rendered" parent ---
                        int renderedIndex = doc.Layers.FindByFullPath("Rendered", -1);

                        // The "Rendered" root is looked up on every pass but only created when it
                        // is missing, so a single root serves all curves.
                        if (renderedIndex < 0)
                        {
                            var layerNew = new Layer { Name = "Rendered" };
                            renderedIndex = doc.Layers.Add(layerNew);
                        }

                        // The bounds check guards against Add having returned -1. An empty Guid
                        // leaves the new child layer at the top level.
                        Guid renderedParentId = (renderedIndex >= 0 && renderedIndex < doc.Layers.Count) ? doc.Layers[renderedIndex].Id : Guid.Empty;

                        int originalLayerIndex = obj.Attributes.LayerIndex;
                        // A source layer index outside the table falls back to the name
                        // "Selection".
                        string originalLayerName = (originalLayerIndex >= 0 && originalLayerIndex < doc.Layers.Count)
                            ? doc.Layers[originalLayerIndex].Name
                            : "Selection";

                        // Check the cache first to avoid repeated FindByFullPath calls per object
                        if (!sourceLayerToDest.TryGetValue(originalLayerIndex, out int destLayerIndex))
                        {
                            // The destination is named from the source layer's short name only.
                            // Source layers that share a name under different parents therefore
                            // resolve to the same "Rendered::" layer, and three curves on layer
                            // "Beams" produce one "Rendered::Beams".
                            string newLayerPath = "Rendered::" + originalLayerName;
                            destLayerIndex = doc.Layers.FindByFullPath(newLayerPath, -1);
                            if (destLayerIndex < 0)
                            {
                                var layerNew = new Layer { Name = originalLayerName };
                                if (renderedParentId != Guid.Empty) layerNew.ParentLayerId = renderedParentId;
                                // The new layer copies the source layer's colour, so the baked
                                // solids show in the same colour as their curves.
                                if (originalLayerIndex >= 0 && originalLayerIndex < doc.Layers.Count)
                                    layerNew.Color = doc.Layers[originalLayerIndex].Color;
                                destLayerIndex = doc.Layers.Add(layerNew);
                            }
                            // Cached whether found or created, so later curves on the same source
                            // layer skip both the lookup and the Add.
                            sourceLayerToDest[originalLayerIndex] = destLayerIndex;
                        }
                        // --- end build-mirrored layer ---

        
                        Brep brep = null;

                        try
                        {
                            // Structural profiles take one of three builds: hollow rectangular or
                            // square sections, circular tubes, or I-sections built from the cached
                            // HeaProfile.
                            if (isStructural)
                            {
                                // ------- RHS/SHS hollow sections: outer and inner sweeps joined with planar end caps -------
                                if ((_selectedProfileType.Equals("RHS", StringComparison.OrdinalIgnoreCase) && _currentRhsProfile != null) ||
                                    (_selectedProfileType.Equals("SHS", StringComparison.OrdinalIgnoreCase) && _currentShsProfile != null))
                                {
                                    // Build section curves: [0]=outer boundary, [1]=inner boundary
                                    var secs = HollowSectionGeometryFactory.BuildRhsSectionCurves(
                                        _currentRhsProfile ?? _currentShsProfile);

                                    // Duplicates leave the factory's curves unchanged while the
                                    // copies are scaled, aligned and moved below.
                                    var outer = secs[0].DuplicateCurve();
                                    var inner = secs[1].DuplicateCurve();

                                    // Uniform scale to model units
                                    if (unitScale != 1.0)
                                    {
                                        // Both loops are scaled about the origin, so the wall
                                        // thickness scales together with the outline.
                                        var scale = Transform.Scale(Point3d.Origin, unitScale);
                                        outer.Transform(scale);
                                        inner.Transform(scale);
                                    }

                                    // Apply alignment in the local section plane
                                    var tr = AlignmentUtil.GetTranslation(outer.GetBoundingBox(true), alignment);
                                    // One translation, computed from the outer loop's bounding
                                    // box, moves both loops, so the inner opening keeps its place
                                    // relative to the outer edge.
                                    if (!tr.IsTiny())
                                    {
                                        var t = Transform.Translation(tr);
                                        outer.Transform(t);
                                        inner.Transform(t);
                                    }

                                    // Frame at start & end of the rail
                                    if (!rail.PerpendicularFrameAt(rail.Domain.Min, out Plane railStart))
                                        railStart = Plane.WorldXY;

                                    // If no end frame can be computed, the start frame is reused
                                    // for cutting the end cap.
                                    if (!rail.PerpendicularFrameAt(rail.Domain.Max, out Plane railEnd))
                                        railEnd = railStart;

                                    // Maps world XY onto the start frame, so the section curves
                                    // are taken to lie in world XY around the origin.
                                    Transform toStart = Transform.PlaneToPlane(Plane.WorldXY, railStart);

                                    // Only copies are moved onto the rail; outer and inner stay in
                                    // the local plane.
                                    var outerStart = outer.DuplicateCurve();
                                    outerStart.Transform(toStart);
                                    var innerStart = inner.DuplicateCurve();
                                    innerStart.Transform(toStart);

                                    // Sweep outer and inner boundaries separately along the rail
                                    var sweep = new SweepOneRail
                                    {
                                        AngleToleranceRadians = doc.ModelAngleToleranceRadians,
                                        SweepTolerance = doc.ModelAbsoluteTolerance,
                                        ClosedSweep = false
                                    };
                                    // The same sweep settings are used for both loops, so the two
                                    // skins follow the rail in the same way.
                                    Brep[] outerSweeps = sweep.PerformSweep(rail, outerStart);
                                    Brep[] innerSweeps = sweep.PerformSweep(rail, innerStart);

                                    // If either sweep fails, an exception is thrown; the catch
                                    // below logs it and skips this curve.
                                    if (outerSweeps == null || outerSweeps.Length == 0 ||
                                        innerSweeps == null || innerSweeps.Length == 0)
                                        throw new Exception("HS sweep failed.");

                                    // Only the first brep of each sweep is used.
                                    Brep outerBrep = outerSweeps[0];
                                    Brep innerBrep = innerSweeps[0];

                                    // Cut both sweeps at start and end to get the cap boundaries
                                    Intersection.BrepPlane(outerBrep, railStart, doc.ModelAbsoluteTolerance, out Curve[] outerCutStart, out var _);
                                    // The return values are ignored. A cut that yields no curves
                                    // gives ChooseLongestClosedCurve a null or empty array, so
                                    // that end gets no edge and no cap.
                                    Intersection.BrepPlane(innerBrep, railStart, doc.ModelAbsoluteTolerance, out Curve[] innerCutStart, out var _);
                                    Intersection.BrepPlane(outerBrep, railEnd, doc.ModelAbsoluteTolerance, out Curve[] outerCutEnd, out var _);
                                    Intersection.BrepPlane(innerBrep, railEnd, doc.ModelAbsoluteTolerance, out Curve[] innerCutEnd, out var _);

                                    // If the plane meets a skin in more than one loop, the longest
                                    // closed loop is used as the cap boundary.
                                    Curve outerStartEdge = ChooseLongestClosedCurve(outerCutStart, doc.ModelAbsoluteTolerance);
                                    Curve innerStartEdge = ChooseLongestClosedCurve(innerCutStart, doc.ModelAbsoluteTolerance);
                                    Curve outerEndEdge = ChooseLongestClosedCurve(outerCutEnd, doc.ModelAbsoluteTolerance);
                                    Curve innerEndEdge = ChooseLongestClosedCurve(innerCutEnd, doc.ModelAbsoluteTolerance);

                                    // The outer and inner loops together give one planar face with
                                    // a hole, the ring of wall at that end. A missing loop leaves
                                    // that end open.
                                    Brep[] startCaps = (outerStartEdge != null && innerStartEdge != null)
                                        ? Brep.CreatePlanarBreps(new[] { outerStartEdge, innerStartEdge }, doc.ModelAbsoluteTolerance)
                                        : null;
                                    Brep[] endCaps = (outerEndEdge != null && innerEndEdge != null)
                                        ? Brep.CreatePlanarBreps(new[] { outerEndEdge, innerEndEdge }, doc.ModelAbsoluteTolerance)
                                        : null;

                                    var pieces = new List<Brep>();
                                    pieces.Add(outerBrep);
                                    pieces.Add(innerBrep);
                                    // Caps are optional here. Without them the join still runs and
                                    // the result is reported as not solid.
                                    if (startCaps != null && startCaps.Length > 0) pieces.Add(startCaps[0]);
                                    if (endCaps != null && endCaps.Length > 0) pieces.Add(endCaps[0]);

                                    // The join uses the model tolerance, and the first joined brep
                                    // becomes the result.
                                    var joinedPieces = Brep.JoinBreps(pieces, doc.ModelAbsoluteTolerance);
                                    if (joinedPieces != null && joinedPieces.Length > 0)
                                    {
                                        var result = joinedPieces[0];
                                        // Merges faces that lie in one plane, such as split pieces
                                        // of a flat side, into single faces.
                                        result.MergeCoplanarFaces(doc.ModelAngleToleranceRadians);
                                        // A result that is not solid is still baked, with only a
                                        // warning.
                                        if (!result.IsSolid)
                                            RhinoApp.WriteLine("[HS] Joined brep is not solid; check naked edges.");
                                        brep = result;
                                    }
                                    else
                                    {
                                        RhinoApp.WriteLine("[HS] Join failed.");
                                        // When the join yields nothing, only the outer skin is
                                        // baked.
                                        brep = pieces.Count > 0 ? pieces[0] : null;
                                    }
                                }
                                // ------- CHS tubes -------
                                else if (_selectedProfileType.Equals("CHS", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The name is looked up again because OnProfileSizeChanged
                                    // caches nothing for CHS.
                                    var chs = ProfileCatalogProvider.Chs != null
                                        ? ProfileCatalogProvider.Chs.TryGet(_profSizeDD.SelectedValue as string)
                                        : null;
                                    if (chs == null)
                                    {
                                        throw new Exception("No CHS profile selected.");
                                    }

                                    if (!rail.PerpendicularFrameAt(rail.Domain.Min, out Plane railStart))
                                        railStart = Plane.WorldXY;

                                    if (!rail.PerpendicularFrameAt(rail.Domain.Max, out Plane railEnd))
                                        railEnd = railStart;

                                    // Radius in model units
                                    var outerRadius = (chs.D * 0.5) * unitScale;
                                    // Example: D 168.3 and T 5 in a metre model give an outer
                                    // radius of 0.08415 and an inner radius of 0.07915. A wall of
                                    // half the diameter or more gives 0, and no inner curve is
                                    // built.
                                    var innerRadius = Math.Max(0.0, outerRadius - (chs.T * unitScale));

                                    // Build section curves at start plane
                                    var outerCurve = new Circle(railStart, outerRadius).ToNurbsCurve();
                                    Curve innerCurve = null;
                                    // An inner radius within zero tolerance means a solid rod,
                                    // which is swept and capped as a single tube.
                                    if (innerRadius > RhinoMath.ZeroTolerance)
                                    {
                                        innerCurve = new Circle(railStart, innerRadius).ToNurbsCurve();
                                    }

                                    // Apply alignment (offset in local plane coordinates)
                                    var alignTranslationCircle = GetAlignmentOffsetVector(railStart, chs.D * unitScale, chs.D * unitScale, align);
                                    // The circle is already on the rail's start plane, so the
                                    // offset uses that plane's axes, with the diameter as both
                                    // width and height. "Top" shifts it by minus one radius along
                                    // the plane's Y axis.
                                    if (!alignTranslationCircle.IsTiny())
                                    {
                                        var alignTransform = Transform.Translation(alignTranslationCircle);
                                        outerCurve.Transform(alignTransform);
                                        // The inner circle gets the same shift, so the wall stays
                                        // even.
                                        innerCurve?.Transform(alignTransform);
                                    }

                                    // Sweep outer tube (open along rail)
                                    var sweep = new SweepOneRail
                                    {
                                        AngleToleranceRadians = doc.ModelAngleToleranceRadians,
                                        SweepTolerance = doc.ModelAbsoluteTolerance,
                                        ClosedSweep = false
                                    };

                                    Brep[] outerSweeps = sweep.PerformSweep(rail, outerCurve);
                                    if (outerSweeps == null || outerSweeps.Length == 0)
                                        throw new Exception("CHS outer sweep failed.");

                                    Brep outerBrep = outerSweeps[0];
                                    Brep innerBrep = null;

                                    // An inner skin is swept only when there is an inner circle.
                                    if (innerCurve != null)
                                    {
                                        Brep[] innerSweeps = sweep.PerformSweep(rail, innerCurve);
                                        if (innerSweeps == null || innerSweeps.Length == 0)
                                            throw new Exception("CHS inner sweep failed.");

                                        innerBrep = innerSweeps[0];
                                    }

                                    // With two skins, the ends are closed by rings cut at the
                                    // rail's start and end planes; with one skin, its open ends
                                    // are simply capped.
                                    if (innerBrep != null)
                                    {
                                        // Cut both breps at start and end to expose annular caps
                                        Intersection.BrepPlane(outerBrep, railStart, doc.ModelAbsoluteTolerance, out Curve[] outerCutStart, out var _);
                                        Intersection.BrepPlane(outerBrep, railEnd, doc.ModelAbsoluteTolerance, out Curve[] outerCutEnd, out var _);
                                        Intersection.BrepPlane(innerBrep, railStart, doc.ModelAbsoluteTolerance, out Curve[] innerCutStart, out var _);
                                        Intersection.BrepPlane(innerBrep, railEnd, doc.ModelAbsoluteTolerance, out Curve[] innerCutEnd, out var _);

                                        // For the tube rings, the first closed loop is used rather
                                        // than the longest.
                                        Curve outerStart = ChooseFirstClosedCurve(outerCutStart, doc.ModelAbsoluteTolerance);
                                        Curve innerStart = ChooseFirstClosedCurve(innerCutStart, doc.ModelAbsoluteTolerance);
                                        Curve outerEnd = ChooseFirstClosedCurve(outerCutEnd, doc.ModelAbsoluteTolerance);
                                        Curve innerEnd = ChooseFirstClosedCurve(innerCutEnd, doc.ModelAbsoluteTolerance);

                                        Brep startAnnulus = null;
                                        Brep endAnnulus = null;

                                        // Create annular caps at start and end
                                        if (outerStart != null && innerStart != null)
                                        {
                                            var capBreps = Brep.CreatePlanarBreps(new[] { outerStart, innerStart }, doc.ModelAbsoluteTolerance);
                                            if (capBreps != null && capBreps.Length > 0)
                                                startAnnulus = capBreps[0];
                                        }

                                        if (outerEnd != null && innerEnd != null)
                                        {
                                            var capBreps = Brep.CreatePlanarBreps(new[] { outerEnd, innerEnd }, doc.ModelAbsoluteTolerance);
                                            if (capBreps != null && capBreps.Length > 0)
                                                endAnnulus = capBreps[0];
                                        }

                                        // Join all pieces: outerBrep + innerBrep + caps
                                        if (startAnnulus != null && endAnnulus != null)
                                        {
                                            // Joined only when both rings exist; otherwise brep
                                            // stays null and the fallback below runs.
                                            var breps = new List<Brep> { outerBrep, innerBrep, startAnnulus, endAnnulus };

                                            var joinedBreps = Brep.JoinBreps(breps, doc.ModelAbsoluteTolerance);
                                            if (joinedBreps != null && joinedBreps.Length > 0)
                                            {
                                                var result = joinedBreps[0];
                                                result.MergeCoplanarFaces(doc.ModelAngleToleranceRadians);
                                                brep = result;
                                            }
                                        }

                                        // Fallback when rings or the join are missing. Both skins
                                        // are capped into solids and the inner one is subtracted
                                        // from the outer. If that difference fails, the capped
                                        // outer tube is baked as a full rod.
                                        if (brep == null)
                                        {
                                            // Fallback: cap both sweeps and subtract inner from outer
                                            var outerCapped = outerBrep.CapPlanarHoles(doc.ModelAbsoluteTolerance);
                                            var innerCapped = innerBrep.CapPlanarHoles(doc.ModelAbsoluteTolerance);
                                            if (outerCapped != null && innerCapped != null)
                                            {
                                                var difference = Brep.CreateBooleanDifference(outerCapped, innerCapped, doc.ModelAbsoluteTolerance);
                                                if (difference != null && difference.Length > 0)
                                                    brep = difference[0];
                                                else
                                                    brep = outerCapped; // Fallback
                                            }
                                            else
                                            {
                                                // Reached when either capping returns null. It caps
                                                // the outer skin on its own and bakes that.
                                                brep = outerBrep.CapPlanarHoles(doc.ModelAbsoluteTolerance);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outer tube only - cap at ends
                                        brep = outerBrep.CapPlanarHoles(doc.ModelAbsoluteTolerance);
                                    }
                                }
                                // ------- I-sections (HEA/HEB/HEM/IPE) -------
                                else
                                {
                                    // The plane handed back by the factory is not used further.
                                    Plane planeInSection;
                                    // generate HEA/HEB/HEM/IPE curve from the catalog profile
                                    Curve sectionCurve = ISectionGeometryFactory.GenerateHeaProfileCurve(_currentProfile, out planeInSection);

                                    // Catalog dimensions are in millimetres and are scaled about
                                    // the origin here, like the typed dimensions.
                                    if (unitScale != 1.0)
                                    {
                                        sectionCurve.Transform(Transform.Scale(Point3d.Origin, unitScale));
                                    }

                                    // Align section curve at local origin then transform to rail start
                                    Curve aligned = AlignmentUtil.ApplyAlignment(sectionCurve, alignment);

                                    // ApplyAlignment has already run on the section at the local
                                    // origin, so the move onto the rail's start frame must come
                                    // after it.
                                    if (!rail.PerpendicularFrameAt(rail.Domain.Min, out Plane railStartPlane))
                                        railStartPlane = Plane.WorldXY;

                                    // Same world-XY-to-start-frame mapping as for the hollow
                                    // sections.
                                    var toWorld = Transform.PlaneToPlane(Plane.WorldXY, railStartPlane);
                                    aligned.Transform(toWorld);

                                    var sweep = new SweepOneRail
                                    {
                                        AngleToleranceRadians = doc.ModelAngleToleranceRadians,
                                        SweepTolerance = doc.ModelAbsoluteTolerance,
                                        ClosedSweep = false
                                    };

                                    Brep[] sweeps = sweep.PerformSweep(rail, aligned);
                                    if (sweeps != null && sweeps.Length > 0)
                                    {
                                        // Several sweep pieces are joined first. If the join
                                        // yields nothing, the first piece is used, and then the
                                        // planar ends are capped.
                                        var joined = Brep.JoinBreps(new List<Brep>(sweeps), doc.ModelAbsoluteTolerance);
                                        brep = (joined != null && joined.Length > 0) ? joined[0] : sweeps[0];
                                        // If capping yields null, the null check after the try
                                        // skips this curve.
                                        brep = brep.CapPlanarHoles(doc.ModelAbsoluteTolerance);
                                    }
                                }
                                // ------- end I-sections -------
                            }
                            else if (isCircular)
                            {
                                // diameter is already in model units, so half of it is the radius.
                                Curve circleProfile = CreateCircleProfile(rail, diameter * 0.5, align);
                                brep = SweepProfile(rail, circleProfile);
                            }
                            else
                            {
                                // Width and height are already in model units here too.
                                Curve rectProfile = CreateRectangleProfile(rail, width, height, align);
                                brep = SweepProfile(rail, rectProfile);
                            }
                        }
                        catch (Exception sweepEx)
                        {
                            // Any exception from building the geometry skips only this curve; the
                            // loop goes on inside the same undo record.
                            RhinoApp.WriteLine("Sweep failed on a curve: " + sweepEx.Message);
                            continue;
                        }

                        // A null result adds nothing and leaves the source curve's attributes
                        // untouched.
                        if (brep == null)
                            continue;

                        // New objects go on the mirrored layer; the source curve keeps its own
                        // layer.
                        var attr = new ObjectAttributes { LayerIndex = destLayerIndex };

                        // Text for SectionDimensions: millimetres for typed sizes, the catalog
                        // name for profiles.
                        string sectionDims;
                        if (isCircular)
                        {
                            // Converted back to millimetres for the label. A 0.2 diameter in a
                            // metre model gives "200 mm", and "0.##" keeps at most two decimals.
                            double diaMm = diameter / unitScale;
                            sectionDims = string.Format("{0:0.##} mm", diaMm);
                        }
                        else if (isStructural)
                        {
                            if (_selectedProfileType.Equals("RHS", StringComparison.OrdinalIgnoreCase) && _currentRhsProfile != null)
                            {
                                sectionDims = _currentRhsProfile.Name;
                            }
                            else if (_selectedProfileType.Equals("SHS", StringComparison.OrdinalIgnoreCase) && _currentShsProfile != null)
                            {
                                sectionDims = _currentShsProfile.Name;
                            }
                            else if (_selectedProfileType.Equals("CHS", StringComparison.OrdinalIgnoreCase))
                            {
                                // CHS takes the name straight from the size dropdown and falls
                                // back to "CHS" when there is none.
                                sectionDims = (_profSizeDD == null) ? "CHS" : ((_profSizeDD.SelectedValue as string) ?? "CHS");
                            }
                            else
                            {
                                sectionDims = _currentProfile != null ? _currentProfile.Name : "Profile";
                            }
                        }
                        else
                        {
                            double wMm = width / unitScale;
                            double hMm = height / unitScale;
                            // For example, 0.2 by 0.3 in a metre model gives "200x300 mm".
                            sectionDims = string.Format("{0:0.##}x{1:0.##} mm", wMm, hMm);
                        }

                        // These keys go on the new brep. The source curve below gets the same set
                        // except "Geometry Type".
                        attr.SetUserString("Geometry Type", "Line");
                        attr.SetUserString("SectionDimensions", sectionDims);
                        attr.SetUserString("Material", material);
                        // The shape label follows the same order of checks as the build:
                        // structural first, then circular, else rectangular.
                        attr.SetUserString("SectionShape", isStructural ? "Structural Profile" : (isCircular ? "Circular" : "Rectangular"));
                        attr.SetUserString("Alignment", align);

                        // Add structural profile metadata if applicable
                        if (isStructural)
                        {
                            attr.SetUserString("ProfileType", _selectedProfileType);
                            // For profiles, the size is the same text as SectionDimensions, that
                            // is the catalog name.
                            attr.SetUserString("ProfileSize", sectionDims);
                        }

                        // Add element type metadata (Lines tab)
                        if (_elementTypeDD != null && _elementTypeDD.SelectedValue != null)
                        {
                            attr.SetUserString("ElementType", _elementTypeDD.SelectedValue as string);
                        }
                        if (_elementNameDD != null && _elementNameDD.SelectedValue != null)
                        {
                            attr.SetUserString("ElementName", _elementNameDD.SelectedValue as string);
                        }

                        // ---- Presentation material assignment (similar to surfaces tab) ----
                        string materialName = _materialDD != null ? _materialDD.SelectedValue as string : null;
                        // Resolved per curve from the Lines material name. With an empty path no
                        // material index is set, though the material source is still switched to
                        // the object.
                        string rmtlPath = MaterialLoader.FindBestRmtlPath(materialName);

                        int matIndex = -1;
                        Guid renderMatId = Guid.Empty;

                        if (!string.IsNullOrEmpty(rmtlPath))
                        {
                            // Ensure/refresh the Rhino material from the RMTL file
                            matIndex = MaterialLoader.EnsureFromRmtl(doc, materialName, rmtlPath, out renderMatId);
                        }
                        else
                        {
                            renderMatId = Guid.Empty;
                        }

                        // Clear any material refs on the new attributes
                        try { if (attr.MaterialRefs != null) attr.MaterialRefs.Clear(); } catch { }

                        // Point to object material (not layer) and bind to the ensured material
                        attr.MaterialSource = ObjectMaterialSource.MaterialFromObject;  // object-level material
                        // MaterialIndex is set only when EnsureFromRmtl returned a valid index.
                        if (matIndex >= 0)
                            attr.MaterialIndex = matIndex;

                        // Some exporters prefer a render-material id; set if API exposes it
                        if (renderMatId != Guid.Empty)
                        {
                            try
                            {
                                // Reflection sets RenderMaterialId only when ObjectAttributes has
                                // a writable Guid property of that name. A failure is logged and
                                // the bake goes on.
                                var pi = typeof(ObjectAttributes).GetProperty("RenderMaterialId");
                                if (pi != null && pi.PropertyType == typeof(Guid) && pi.CanWrite)
                                    pi.SetValue(attr, renderMatId, null);
                            }
                            catch (Exception ridEx)
                            {
                                RhinoApp.WriteLine("[MAT] Could not set RenderMaterialId on attributes: " + ridEx.Message);
                            }
                        }

                        // An empty Guid means the document did not add the brep. It is not
                        // counted, but the source curve still gets its metadata.
                        var addedId = doc.Objects.AddBrep(brep, attr);
                        if (addedId != Guid.Empty)
                            created++;

                        // ---- Update original object attributes: only set user metadata, keep the object's layer unchanged ----
                        var newAttrs = obj.Attributes.Duplicate();
                        // A duplicate of the curve's attributes is edited, so its layer, colour
                        // and other settings are kept and only user strings are added or
                        // overwritten.
                        newAttrs.SetUserString("SectionDimensions", sectionDims);
                        newAttrs.SetUserString("Material", material);
                        newAttrs.SetUserString("SectionShape", isStructural ? "Structural Profile" : (isCircular ? "Circular" : "Rectangular"));
                        newAttrs.SetUserString("Alignment", align);

                        // Add structural profile metadata if applicable
                        if (isStructural)
                        {
                            newAttrs.SetUserString("ProfileType", _selectedProfileType);
                            newAttrs.SetUserString("ProfileSize", sectionDims);
                        }

                        // Add element type metadata (Lines tab)
                        if (_elementTypeDD != null && _elementTypeDD.SelectedValue != null)
                        {
                            newAttrs.SetUserString("ElementType", _elementTypeDD.SelectedValue as string);
                        }
                        if (_elementNameDD != null && _elementNameDD.SelectedValue != null)
                        {
                            newAttrs.SetUserString("ElementName", _elementNameDD.SelectedValue as string);
                        }

                        // Replaces the curve's attributes in the document as part of the same undo
                        // record.
                        doc.Objects.ModifyAttributes(obj.Id, newAttrs, true);
                    }

                    // One redraw after the loop rather than one per object.
                    doc.Views.Redraw();
                    MessageBox.Show(string.Format("Created {0} brep(s) on render layer(s).", created), MessageBoxType.Information);
                }
                finally
                {
                    // Closes the undo record even when an exception escapes the loop, so
                    // everything created before it can be undone in one step.
                    if (undoRecord != 0)
                        doc.EndUndoRecord(undoRecord);
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers every step, including those before the undo record. The
                // user gets a short dialog, and the full exception goes to the command line.
                RhinoApp.WriteLine("BakeGeometry error: " + ex);
                MessageBox.Show("An error occurred while baking geometry. See command history for details.",
                                MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Picks one closed boundary from the curves a plane cut produced, or returns null for a
        /// null or empty array. The pieces are joined within tolerance, and the longest closed
        /// result is kept. If none is closed, the first joined curve is used; if joining produced
        /// nothing, the first closed input is used, or else the first input. For example, joined
        /// loops of length 400 and 360 return the 400 one. An open choice is then closed with
        /// MakeClosed.
        /// </summary>
        private static Curve ChooseLongestClosedCurve(Curve[] curves, double tolerance)
        {
            if (curves == null || curves.Length == 0)
                return null;

            Curve[] joined = Curve.JoinCurves(curves, tolerance);
            Curve chosen = null;
            if (joined != null && joined.Length > 0)
            {
                // Starts below any real length, so the first closed curve always replaces it.
                double maxLength = -1.0;
                foreach (var curve in joined)
                {
                    if (!curve.IsClosed)
                        continue;
                    double length = curve.GetLength();
                    if (length > maxLength)
                    {
                        maxLength = length;
                        chosen = curve;
                    }
                }
                // No joined curve is closed, so the first one is taken and closed below.
                if (chosen == null)
                    chosen = joined[0];
            }
            else
            {
                // Used when joining returns nothing; the raw cut pieces are searched instead.
                chosen = curves.FirstOrDefault(x => x.IsClosed) ?? curves[0];
            }

            // Closes the chosen curve within tolerance when its ends are apart.
            if (!chosen.IsClosed)
                chosen.MakeClosed(tolerance);
            return chosen;
        }

        /// <summary>
        /// Same joining and closing steps as ChooseLongestClosedCurve, but it keeps the first
        /// closed joined curve instead of the longest. The CHS ring caps use it.
        /// </summary>
        private static Curve ChooseFirstClosedCurve(Curve[] curves, double tolerance)
        {
            if (curves == null || curves.Length == 0)
                return null;

            Curve[] joined = Curve.JoinCurves(curves, tolerance);
            Curve chosen;
            if (joined != null && joined.Length > 0)
                chosen = joined.FirstOrDefault(x => x.IsClosed) ?? joined[0];
            else
                chosen = curves.FirstOrDefault(x => x.IsClosed) ?? curves[0];

            if (!chosen.IsClosed)
                chosen.MakeClosed(tolerance);
            return chosen;
        }

        /// <summary>
        /// Maps the Lines alignment text to the Alignment enum by an exact lower-cased match. Null,
        /// empty, "Centered" and any unknown text give Centered. Unlike ParseSurfaceAlignmentMode
        /// it does not trim, so " Top" maps to Centered.
        /// </summary>
        private Alignment ParseAlignment(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Alignment.Centered;

            var t = text.ToLowerInvariant();
            if (t == "top")
                return Alignment.Top;
            if (t == "bottom")
                return Alignment.Bottom;
            if (t == "left")
                return Alignment.Left;
            if (t == "right")
                return Alignment.Right;
            if (t == "top-left")
                return Alignment.TopLeft;
            if (t == "top-right")
                return Alignment.TopRight;
            if (t == "bottom-left")
                return Alignment.BottomLeft;
            if (t == "bottom-right")
                return Alignment.BottomRight;
            return Alignment.Centered;
        }


        /// <summary>
        /// Builds a closed rectangle centred on the rail start in the rail's perpendicular frame,
        /// then shifts it by the alignment offset. The frame falls back to world XY when none can
        /// be computed. Width and height are in model units; for 0.2 by 0.3 the corners sit at ±0.1
        /// along the frame's X axis and ±0.15 along its Y axis.
        /// </summary>
        private Curve CreateRectangleProfile(Curve rail, double width, double height, string alignment)
        {
            if (!rail.PerpendicularFrameAt(rail.Domain.Min, out Plane plane))
                plane = Plane.WorldXY;

            double halfW = width * 0.5;
            double halfH = height * 0.5;

            var corners = new[]
            {
                plane.PointAt(-halfW, -halfH),
                plane.PointAt(halfW,  -halfH),
                plane.PointAt(halfW,   halfH),
                plane.PointAt(-halfW,  halfH),
                plane.PointAt(-halfW, -halfH)
            };

            // Five points with the last equal to the first make the polyline closed.
            var polyline = new Polyline(corners);
            var nurbs = polyline.ToNurbsCurve();

            // The original alignment text is passed on, and the offset uses the full width and
            // height of the rectangle.
            Vector3d offset = GetAlignmentOffsetVector(plane, width, height, alignment);
            if (!offset.IsTiny())
            {
                var t = Transform.Translation(offset);
                nurbs.Transform(t);
            }

            return nurbs;
        }

        /// <summary>
        /// Builds a circle of the given radius on the rail's start frame, or world XY as fallback,
        /// and shifts it by the alignment offset, with the diameter used as both width and height.
        /// </summary>
        private Curve CreateCircleProfile(Curve rail, double radius, string alignment)
        {
            if (!rail.PerpendicularFrameAt(rail.Domain.Min, out Plane plane))
                plane = Plane.WorldXY;

            var circle = new Circle(plane, radius);
            var nurbs = circle.ToNurbsCurve();

            double diam = radius * 2.0;
            Vector3d offset = GetAlignmentOffsetVector(plane, diam, diam, alignment);
            if (!offset.IsTiny())
            {
                var t = Transform.Translation(offset);
                nurbs.Transform(t);
            }

            return nurbs;
        }

        /// <summary>
        /// Turns an alignment string into a shift in the section plane for a section of the given
        /// width and height. Direction words are found by substring, so "top-left" sets both top
        /// and left; right wins over left and top wins over bottom. With width 200 and height 300,
        /// "bottom-right" gives +100 along the plane's X axis and +150 along its Y axis, and
        /// "top-left" gives -100 and -150. Empty, "Centered" or unknown text gives zero.
        /// </summary>
        private Vector3d GetAlignmentOffsetVector(Plane plane, double width, double height, string alignment)
        {
            if (string.IsNullOrEmpty(alignment))
                return Vector3d.Zero;

            // Trimmed and lower-cased, so "Top-Left" and " top-left " behave alike.
            var a = alignment.Trim().ToLowerInvariant();
            bool top = a.Contains("top");
            bool bottom = a.Contains("bottom");
            bool left = a.Contains("left");
            bool right = a.Contains("right");
            bool center = a.Contains("center");

            double dx = 0, dy = 0;
            if (right)
                dx = width * 0.5;
            else if (left)
                dx = -width * 0.5;

            if (top)
                dy = -height * 0.5; // rail on top edge: section shifts to negative local Y
            else if (bottom)
                dy = +height * 0.5;

            if (center && !(top || bottom || left || right))
            {
                dx = 0;
                dy = 0;
            }

            // The shift is built from the plane's own axes, so it follows the rail frame rather
            // than the world axes.
            return (plane.XAxis * dx) + (plane.YAxis * dy);
        }

        /// <summary>
        /// Sweeps a closed profile along the rail using the active document's tolerances, joins the
        /// pieces and caps the planar ends. It returns null when the sweep yields nothing. The
        /// profile is expected at the rail start, where CreateRectangleProfile and
        /// CreateCircleProfile place it.
        /// </summary>
        private Brep SweepProfile(Curve rail, Curve profile)
        {
            var doc = RhinoDoc.ActiveDoc;
            var sweep = new SweepOneRail();
            sweep.AngleToleranceRadians = doc.ModelAngleToleranceRadians;
            sweep.SweepTolerance = doc.ModelAbsoluteTolerance;
            sweep.ClosedSweep = false;

            // Closes the profile within a fixed 1e-6 tolerance, separate from the document
            // tolerance; the rectangle and circle profiles are already closed.
            profile.MakeClosed(1e-6);

            var sweeps = sweep.PerformSweep(rail, profile);
            if (sweeps == null || sweeps.Length == 0)
                return null;

            // If the join returns nothing, the first sweep piece is used.
            var joined = Brep.JoinBreps(new List<Brep>(sweeps), doc.ModelAbsoluteTolerance);
            Brep b = (joined != null && joined.Length > 0) ? joined[0] : sweeps[0];
            // If capping yields null, the caller's null check skips the curve.
            b = b.CapPlanarHoles(doc.ModelAbsoluteTolerance);
            return b;
        }

        /// <summary>
        /// Thickens each selected single-face surface into a solid and adds it on a mirrored layer,
        /// with metadata and material handled as in BakeGeometry. The thickness is checked in
        /// millimetres and scaled, and the material is resolved once for all faces. For each face,
        /// the normal at the middle of its domain sets the offset direction: Centered grows half
        /// the thickness each way, while Bottom and Top grow the full thickness to one side. A face
        /// that does not give a closed solid is skipped.
        /// </summary>
        private void BakeSurfaceGeometry()
        {
            try
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc == null)
                    return;

                // unit scale (same convention as lines tab)
                double unitScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);

                double wall;
                if (!double.TryParse(_wallThkBox?.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out wall) ||
                    wall <= 0)
                {
                    MessageBox.Show("Please enter a valid thickness (mm).", MessageBoxType.Warning);
                    return;
                }

                // Example: 200 mm in a metre model gives half 0.1 and full 0.2.
                double half = 0.5 * wall * unitScale; // for centered offset
                double full = wall * unitScale; // for top/bottom offsets

                string material = (_surfMaterialDD != null && _surfMaterialDD.SelectedValue != null)
                    ? _surfMaterialDD.SelectedValue as string
                    : string.Empty;

                string align = (_surfAlignmentDD != null && _surfAlignmentDD.SelectedValue != null)
                    ? _surfAlignmentDD.SelectedValue as string
                    : "Centered";

                // Only Centered, Top and Bottom exist here; the nine-way Lines alignment plays no
                // part.
                var alignMode = ParseSurfaceAlignmentMode(align);

                var selected = RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false);
                var selectedFaces = new List<RhinoObject>();

                // Accepts a Surface or a Brep with exactly one face; polysurfaces and other
                // objects are ignored.
                foreach (var obj in selected)
                {
                    if (obj == null)
                        continue;

                    // Accept either a Rhino.Geometry.Surface object,
                    // or a Brep that consists of exactly one face.
                    if (obj.Geometry is Surface)
                    {
                        selectedFaces.Add(obj);
                    }
                    else if (obj.Geometry is Brep brep && brep != null && brep.Faces != null && brep.Faces.Count == 1)
                    {
                        selectedFaces.Add(obj);
                    }
                }

                if (selectedFaces.Count == 0)
                {
                    MessageBox.Show("Please select one or more single surfaces in Rhino and try again.",
                                    MessageBoxType.Information);
                    return;
                }

                // Resolved once before the loop, so every face gets the same material index and
                // render material.
                string rmtlPath = MaterialLoader.FindBestRmtlPath(material);

                Guid renderMatId; // render material guid from EnsureFromRmtl
                int matIndex = -1;

                // EnsureFromRmtl creates/updates the material in doc.Materials and gives us the index + render material id
                if (!string.IsNullOrEmpty(rmtlPath))
                {
                    matIndex = MaterialLoader.EnsureFromRmtl(doc, material, rmtlPath, out renderMatId);
                }
                else
                {
                    renderMatId = Guid.Empty;
                }

                uint undoRecord = 0;
                try
                {
                    // Layers, new solids and attribute edits made in the loop all go into this one
                    // undo record.
                    undoRecord = doc.BeginUndoRecord("Bake Surface Geometry");

                    var sourceLayerToDest = new Dictionary<int, int>();
                    int created = 0;

                    foreach (var obj in selectedFaces)
                    {
                        // Resolve to a single BrepFace
                        BrepFace face = null;

                        // 1) Rhino.Geometry.Surface case: single patch
                        if (obj.Geometry is Surface surfGeom)
                        {
                            // Wrap the surface as a Brep; it's a single-patch surface so Brep.Faces.Count == 1
                            var surfaceBrep = surfGeom.ToBrep();
                            // ToBrep wraps the surface in a one-face brep; a null or faceless
                            // result skips the object.
                            if (surfaceBrep == null || surfaceBrep.Faces.Count == 0)
                                continue;

                            face = surfaceBrep.Faces[0];
                        }
                        // 2) Single-face Brep case
                        else if (obj.Geometry is Brep brepGeom && brepGeom.Faces.Count == 1)
                        {
                            // A Brep with any other face count leaves face null, and the check
                            // below skips it.
                            face = brepGeom.Faces[0];
                        }

                        if (face == null)
                            continue;

                        // 3) Compute solid from face with offset
                        // Use the model's absolute tolerance and get the face normal once.
                        double tol = doc.ModelAbsoluteTolerance;
                        Interval uInt = face.Domain(0);
                        Interval vInt = face.Domain(1);
                        // The normal is taken at the midpoint of each domain; for a u domain of 0
                        // to 10 it is taken at u = 5.
                        double u = 0.5 * (uInt.T0 + uInt.T1);
                        double v = 0.5 * (vInt.T0 + vInt.T1);

                        var normal = face.NormalAt(u, v);
                        // An invalid or zero normal falls back to world Z, so the offset direction
                        // is still defined.
                        if (!normal.IsValid || normal.IsTiny())
                            normal = Vector3d.ZAxis;
                        normal.Unitize();

                        // Sign of the normal's Z component; treated as +1 when the normal is horizontal
                        double signZ = Math.Sign(normal.Z);
                        // A vertical face has Z 0, which is treated as +1 so that Top and Bottom
                        // still choose a side.
                        if (signZ == 0) signZ = 1.0;

                        // Direction factor: +1 for bottom (grow with normal), -1 for top (recede along normal), 0 for centered
                        double dirZ = alignMode == AlignmentMode.Bottom
                            ? +1.0
                            : (alignMode == AlignmentMode.Top ? -1.0 : 0.0);

                        Brep solid = null;

                        // Centered offsets by half on both sides, so the total thickness equals
                        // wall; 200 mm gives 100 mm each way.
                        if (dirZ == 0.0)
                        {
                            // Centered – classic thick solid about the original face
                            solid = Brep.CreateFromOffsetFace(
                                face,
                                half,      // +half on one side, -half on the other
                                tol,
                                true,      // both sides
                                true);     // solidify
                        }
                        else
                        {
                            // Top / Bottom – signed in "bottom means up" convention
                            // Bottom => surface becomes bottom => offset by +|wall| along normal
                            // Top    => surface becomes top    => offset by -|wall| along normal
                            double signedOffset = dirZ * signZ * full;

                            // Multiplying by signZ keeps the growth direction fixed in world Z
                            // whichever way the face normal points. For Bottom with a downward
                            // normal (signZ -1) and full 0.2, the offset is -0.2 along the normal,
                            // which is 0.2 upward.
                            solid = Brep.CreateFromOffsetFace(
                                face,
                                signedOffset,  // -wall (top), +wall (bottom)
                                tol,
                                false,         // one-sided offset
                                true);         // solidify
                        }
                        
                        
                        // A null result or one that is not closed is skipped with a log line,
                        // before any layer is made for it.
                        if (solid == null || !solid.IsSolid)
                        {
                            RhinoApp.WriteLine("Failed to create solid from selected surface. Skipping one object.");
                            continue;
                        }

                        // --- Build mirrored layer under "Rendered" parent (one layer per source layer) ---
                        int renderedIndex = doc.Layers.FindByFullPath("Rendered", -1);
                        // Layer mirroring works as on the Lines tab: one "Rendered::" child per
                        // source layer name, cached by source layer index for this bake.
                        if (renderedIndex < 0)
                        {
                            var layerRoot = new Layer { Name = "Rendered" };
                            renderedIndex = doc.Layers.Add(layerRoot);
                        }

                        Guid renderedParentId = (renderedIndex >= 0 && renderedIndex < doc.Layers.Count)
                            ? doc.Layers[renderedIndex].Id
                            : Guid.Empty;
                        int originalLayerIndex = obj.Attributes.LayerIndex;
                        string originalLayerName = (originalLayerIndex >= 0 && originalLayerIndex < doc.Layers.Count)
                            ? doc.Layers[originalLayerIndex].Name
                            : "Selection";
                        if (!sourceLayerToDest.TryGetValue(originalLayerIndex, out int destLayerIndex))
                        {
                            string newLayerPath = "Rendered::" + originalLayerName;
                            destLayerIndex = doc.Layers.FindByFullPath(newLayerPath, -1);
                            if (destLayerIndex < 0)
                            {
                                var layerNew = new Layer { Name = originalLayerName };
                                if (renderedParentId != Guid.Empty)
                                    layerNew.ParentLayerId = renderedParentId;
                                if (originalLayerIndex >= 0 && originalLayerIndex < doc.Layers.Count)
                                    layerNew.Color = doc.Layers[originalLayerIndex].Color;
                                destLayerIndex = doc.Layers.Add(layerNew);
                            }

                            sourceLayerToDest[originalLayerIndex] = destLayerIndex;
                        }

                        var attr = new ObjectAttributes { LayerIndex = destLayerIndex };
                        
                        // Records the typed millimetre value, not the scaled one, so 200 gives
                        // "200 mm" in any model unit.
                        string thkMetadata = string.Format("{0:0.##} mm", wall);
                        attr.SetUserString("Geometry Type", "Surface");
                        attr.SetUserString("WallThickness", thkMetadata);
                        attr.SetUserString("Material", material);
                        
                        // Add element type metadata (Surfaces tab)
                        if (_surfElementTypeDD != null && _surfElementTypeDD.SelectedValue != null)
                        {
                            attr.SetUserString("ElementType", _surfElementTypeDD.SelectedValue as string);
                        }
                        if (_surfElementNameDD != null && _surfElementNameDD.SelectedValue != null)
                        {
                            attr.SetUserString("ElementName", _surfElementNameDD.SelectedValue as string);
                        }
                        
                        // --- USER STRING: ALIGNMENT ---
                        attr.SetUserString("Alignment", align);
                        
                        // --- MATERIAL ASSIGNMENT (Rhino material definition + render mat) ---
                        try
                        {
                            // MaterialRefs is cleared when present, and any exception from
                            // clearing is swallowed before the material source is set.
                            if (attr.MaterialRefs != null)
                            {
                                attr.MaterialRefs.Clear();
                            }
                        }
                        catch
                        {
                            // Some Rhino builds don't expose MaterialRefs or Clear; it's safe to ignore
                        }

                        // Explicitly tell Rhino: this object uses the material defined on the object,
                        // not the layer material.
                        attr.MaterialSource = ObjectMaterialSource.MaterialFromObject;

                        // MaterialIndex points to the Rhino material row created/updated by EnsureFromRmtl
                        if (matIndex >= 0)
                        {
                            // Set only when EnsureFromRmtl returned a valid index; otherwise the
                            // object keeps the default index.
                            attr.MaterialIndex = matIndex;
                        }

                        // Some Rhino builds also support explicit render-material GUIDs on objects.
                        // If the property exists, set it as well via reflection; otherwise just ignore.
                        if (renderMatId != Guid.Empty)
                        {
                            try
                            {
                                var pi = typeof(ObjectAttributes).GetProperty("RenderMaterialId");
                                if (pi != null && pi.PropertyType == typeof(Guid) && pi.CanWrite)
                                {
                                    pi.SetValue(attr, renderMatId, null);
                                }
                            }
                            catch (Exception ridEx)
                            {
                                RhinoApp.WriteLine(
                                    "[MAT] Could not set RenderMaterialId on attributes (surface): " + ridEx.Message);
                            }
                        }

                        // ---- Add the new brep object on the render layer with proper material assignment ----
                        var addedId = doc.Objects.AddBrep(solid, attr);
                        // Counts only solids the document accepted.
                        if (addedId != Guid.Empty)
                            created++;

                        // ---- Update original object attributes: preserve layer, add metadata ----
                        var newAttrs = obj.Attributes.Duplicate();
                        // Unlike the Lines tab, the source surface also gets "Geometry Type".
                        newAttrs.SetUserString("Geometry Type", "Surface");
                        newAttrs.SetUserString("WallThickness", thkMetadata);
                        newAttrs.SetUserString("Material", material);
                        
                        // Add element type metadata (Surfaces tab)
                        if (_surfElementTypeDD != null && _surfElementTypeDD.SelectedValue != null)
                        {
                            newAttrs.SetUserString("ElementType", _surfElementTypeDD.SelectedValue as string);
                        }
                        if (_surfElementNameDD != null && _surfElementNameDD.SelectedValue != null)
                        {
                            newAttrs.SetUserString("ElementName", _surfElementNameDD.SelectedValue as string);
                        }
                        
                        // Mirror alignment onto the original object as well
                        newAttrs.SetUserString("Alignment", align);
                        
                        // The source keeps its layer and geometry; only its user strings change.
                        doc.Objects.ModifyAttributes(obj.Id, newAttrs, true);
                    }

                    // Single redraw at the end, like lines tab
                    doc.Views.Redraw();
                    MessageBox.Show(string.Format("Created {0} solid surface(s).", created), MessageBoxType.Information);
                }
                finally
                {
                    // Closes the undo record as in BakeGeometry, so the whole surface bake undoes
                    // as one step.
                    if (undoRecord != 0)
                        doc.EndUndoRecord(undoRecord);
                }
            }
            catch (Exception ex)
            {
                // Full exception to the command line, with a short dialog for the user.
                RhinoApp.WriteLine("BakeSurfaceGeometry error: " + ex);
                MessageBox.Show(
                    "An error occurred while baking surfaces. See command history for details.",
                    MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Maps the surface alignment text to AlignmentMode after trimming and lower-casing.
        /// Anything other than "top" or "bottom", including null or empty text, gives Centered.
        /// </summary>
        private AlignmentMode ParseSurfaceAlignmentMode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return AlignmentMode.Centered;

            var t = text.Trim().ToLowerInvariant();
            if (t == "top")
                return AlignmentMode.Top;
            if (t == "bottom")
                return AlignmentMode.Bottom;
            return AlignmentMode.Centered;
        }
    }
}
