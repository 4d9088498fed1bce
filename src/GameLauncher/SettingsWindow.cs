/*
 * A settings window that themes itself from an ini file, offers resolutions read from a
 * tab-separated list, and reads and writes a two-line option file. The constructor runs three
 * steps in order: the theme is pushed into the window's own resource dictionary, the resolution
 * list is filled, and saved options are applied. The options step indexes the resolution list, so
 * it depends on the list step leaving at least one entry. The two option fields are shared state:
 * the combo box and checkbox handlers keep them current, and the save button writes them out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GameLauncher
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Entry i matches combo box item i, so a selected index can be used directly in this list;
        /// value is the number stored in the option file, and width and height only give the item
        /// text.
        /// </summary>
        private List<(int value, int width, int height)> resolutions = new List<(int value, int width, int height)>();
        /// <summary>
        /// Holds the resolution's value field rather than a combo index, because that field is what
        /// SaveSettings writes.
        /// </summary>
        private int selectedResolutionValue = 0;
        private bool isWindowedMode;

        /// <summary>
        /// If any setup step throws, the error is shown and the window closes itself.
        /// </summary>
        public SettingsWindow()
        {
            try
            {
                InitializeComponent();
                // Apply theme from the launcher's image/Autopatch/config.ini before loading content
                ApplyThemeFromConfig();
                LoadResolutions();
                // Must follow LoadResolutions, because LoadSettings reads resolutions[0] and
                // selects combo indices that only exist once the list is filled.
                LoadSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to initialize settings window: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        private void ApplyThemeFromConfig()
        {
            try
            {
                // The theme is found from the application's base directory, while resolutions and
                // options are read from the current working directory, and the two can differ.
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string iniDir = Path.Combine(baseDir, "image", "Autopatch");
                Directory.CreateDirectory(iniDir);
                string iniPath = Path.Combine(iniDir, "config.ini");
                // A default theme file is written only when none exists, so edits to an existing
                // file are kept.
                if (!File.Exists(iniPath))
                {
                    File.WriteAllText(iniPath,
                        "[Theme]\r\n" +
                        "Primary=#6200EE\r\n" +
                        "PrimaryHover=#3700B3\r\n" +
                        "PrimaryPressed=#1A0E4F\r\n\r\n" +
                        "Settings=#0288D1\r\n" +
                        "SettingsHover=#01579B\r\n" +
                        "SettingsPressed=#013E6B\r\n\r\n" +
                        "TitleBar=#1A237E\r\n" +
                        "CardBg=#0D1421\r\n" +
                        "Border=#2196F3\r\n" +
                        "Text=#FFFFFF\r\n\r\n" +
                        "Track=#2A2A2A\r\n" +
                        "TrackBorder=#3F3F3F\r\n\r\n" +
                        "ProgressStart=#00C853\r\n" +
                        "ProgressEnd=#00E676\r\n" +
                        "ProgressGlow=#00C853\r\n");
                }

                // Item1 is a lookup that returns its fallback when a key is absent or blank.
                var theme = LoadIniTheme(iniPath);
                // A missing key gives null, and the Set methods skip null, so that resource keeps
                // the value defined for the window.
                string Get(string key) => theme.Item1(key, null);
                // Colors
                SetColorResource("ColorPrimary", Get("Primary"));
                // The fallback is computed even when the key is present, and is used only if it is
                // missing; for Primary=#6200EE at 0.25 the channels become 98*0.75=73 (0x49), 0
                // and 238*0.75=178 (0xB2), giving #FF4900B2.
                SetColorResource("ColorPrimaryHover", theme.Item1("PrimaryHover", DarkenHex(Get("Primary"), 0.25)));
                SetColorResource("ColorPrimaryPressed", theme.Item1("PrimaryPressed", DarkenHex(Get("Primary"), 0.45)));

                SetColorResource("ColorSettings", Get("Settings"));
                SetColorResource("ColorSettingsHover", theme.Item1("SettingsHover", DarkenHex(Get("Settings"), 0.2)));
                SetColorResource("ColorSettingsPressed", theme.Item1("SettingsPressed", DarkenHex(Get("Settings"), 0.4)));

                SetColorResource("ColorTitleBar", Get("TitleBar"));
                SetColorResource("ColorCardBg", Get("CardBg"));
                SetColorResource("ColorBorder", Get("Border"));
                SetColorResource("ColorText", Get("Text"));

                SetColorResource("ColorTrack", Get("Track"));
                SetColorResource("ColorTrackBorder", Get("TrackBorder"));

                SetColorResource("ColorProgressStart", Get("ProgressStart"));
                SetColorResource("ColorProgressEnd", Get("ProgressEnd"));
                // When ProgressGlow is not set, the glow uses the ProgressStart colour.
                SetColorResource("ColorProgressGlow", theme.Item1("ProgressGlow", Get("ProgressStart")));

                // Brushes
                SetBrushResource("BrushText", Get("Text"));
                SetBrushResource("BrushCardBg", Get("CardBg"));
                SetBrushResource("BrushBorder", Get("Border"));
                SetBrushResource("BrushTitleBar", Get("TitleBar"));
                SetBrushResource("BrushSettings", Get("Settings"));
                // Brush keys repeat the colour keys with the same darken factors, so a change to
                // one fallback should be made in both places.
                SetBrushResource("BrushSettingsHover", theme.Item1("SettingsHover", DarkenHex(Get("Settings"), 0.2)));
                SetBrushResource("BrushSettingsPressed", theme.Item1("SettingsPressed", DarkenHex(Get("Settings"), 0.4)));

                SetBrushResource("BrushPrimary", Get("Primary"));
                SetBrushResource("BrushPrimaryHover", theme.Item1("PrimaryHover", DarkenHex(Get("Primary"), 0.25)));
                SetBrushResource("BrushPrimaryPressed", theme.Item1("PrimaryPressed", DarkenHex(Get("Primary"), 0.45)));

                SetBrushResource("BrushTrack", Get("Track"));
                SetBrushResource("BrushTrackBorder", Get("TrackBorder"));
            }
            catch (Exception ex)
            {
                // Theme errors, such as an unparsable colour string, are shown; resources set
                // before the error keep their new values.
                MessageBox.Show($"Error applying theme: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Loads the [Theme] section into a dictionary-like accessor
        private (Func<string, string, string>, Dictionary<string, string>) LoadIniTheme(string path)
        {
            // Keys are matched without regard to case, so "primary" and "Primary" are the same
            // entry.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string currentSection = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Blank lines and lines starting with ';' or '#' are comments; a colour such as
                // #6200EE is safe because it sits after a key and '='.
                if (string.IsNullOrEmpty(line) || line.StartsWith(";") || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header line changes which section the following keys belong to.
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int idx = line.IndexOf('=');
                // Skips lines with no '=' and lines whose key would be empty, such as "=value".
                if (idx <= 0) continue;
                string key = line.Substring(0, idx).Trim();
                string val = line.Substring(idx + 1).Trim();
                // Only [Theme] keys are kept; if a key appears more than once, the later line
                // wins.
                if (currentSection.Equals("Theme", StringComparison.OrdinalIgnoreCase)) dict[key] = val;
            }

            return ((string key, string fallback) => dict.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v) ? v : fallback, dict);
        }

        // Darken a hex color by a factor 0..1 (0 = no change, 1 = fully black)
        private string DarkenHex(string hex, double factor)
        {
            try
            {
                // A blank input is returned unchanged, so a missing base colour gives a null
                // fallback and that resource is left as it is.
                if (string.IsNullOrWhiteSpace(hex)) return hex;
                // The converter throws on text it cannot parse; the catch then returns the input
                // unchanged, so the later Set call raises the error instead.
                var col = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
                var darker = System.Windows.Media.Color.FromArgb(col.A,
                    (byte)Math.Max(0, Math.Min(255, col.R * (1 - factor))),
                    (byte)Math.Max(0, Math.Min(255, col.G * (1 - factor))),
                    (byte)Math.Max(0, Math.Min(255, col.B * (1 - factor))));
                // The output is always eight hex digits in ARGB order, with alpha unchanged from
                // the input.
                return $"#{darker.A:X2}{darker.R:X2}{darker.G:X2}{darker.B:X2}";
            }
            catch
            {
                return hex;
            }
        }


        private void LoadResolutions()
        {
            try
            {
                // Each valid line holds three tab-separated integers: value, width and height.
                var resolutionListFile = Path.Combine(Directory.GetCurrentDirectory(), "PrintScreenList.txt");
                if (!File.Exists(resolutionListFile))
                {
                    // Default 1024x720 resolution
                    resolutions.Add((22, 1024, 720));
                    // Setting the index raises SelectionChanged, which reads resolutions[0]; that
                    // works only because the list entry is added before the combo item.
                    ResolutionComboBox.Items.Add("1024x720");
                    ResolutionComboBox.SelectedIndex = 0;
                    selectedResolutionValue = 22;
                    return;
                }

                var lines = File.ReadAllLines(resolutionListFile);
                // Both lists are cleared together so their indices stay aligned.
                resolutions.Clear();
                ResolutionComboBox.Items.Clear();

                if (lines.Length == 0)
                {
                    resolutions.Add((22, 1024, 720));
                    ResolutionComboBox.Items.Add("1024x720");
                    ResolutionComboBox.SelectedIndex = 0;
                    selectedResolutionValue = 22;
                    return;
                }

                foreach (var line in lines)
                {
                    var parts = line.Split('\t');
                    // For example, "22\t1024\t720" becomes (22, 1024, 720) shown as "1024x720"; a
                    // line with another field count or a non-integer field is skipped without
                    // notice.
                    if (parts.Length == 3 && int.TryParse(parts[0], out int value) &&
                        int.TryParse(parts[1], out int width) && int.TryParse(parts[2], out int height))
                    {
                        resolutions.Add((value, width, height));
                        ResolutionComboBox.Items.Add($"{width}x{height}");
                    }
                }

                // A file with only unusable lines ends up with the same single default as a
                // missing file.
                if (resolutions.Count == 0)
                {
                    resolutions.Add((22, 1024, 720));
                    ResolutionComboBox.Items.Add("1024x720");
                    ResolutionComboBox.SelectedIndex = 0;
                    selectedResolutionValue = 22;
                }
                else
                {
                    ResolutionComboBox.SelectedIndex = 0;
                    selectedResolutionValue = resolutions[0].value;
                }
            }
            catch (Exception ex)
            {
                // After any error the list is reset to the single default, so LoadSettings still
                // finds entry 0.
                MessageBox.Show($"Error loading resolutions: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                resolutions.Clear();
                ResolutionComboBox.Items.Clear();
                resolutions.Add((22, 1024, 720));
                ResolutionComboBox.Items.Add("1024x720");
                ResolutionComboBox.SelectedIndex = 0;
                selectedResolutionValue = 22;
            }
        }

        private void LoadSettings()
        {
            try
            {
                var optFile = Path.Combine(Directory.GetCurrentDirectory(), "AutopatchOption.opt");
                if (!File.Exists(optFile))
                {
                    // Default: windowed mode, 1024x720 resolution
                    isWindowedMode = true;
                    WindowedModeCheckBox.IsChecked = true;
                    // Called after LoadResolutions, so the list holds at least one entry; if no
                    // row carries value 22 the first row is selected, and the value kept is the
                    // selected row's.
                    var defaultIndex = resolutions.FindIndex(r => r.value == 22);
                    ResolutionComboBox.SelectedIndex = defaultIndex >= 0 ? defaultIndex : 0;
                    selectedResolutionValue = resolutions[ResolutionComboBox.SelectedIndex].value;
                    return;
                }

                var lines = File.ReadAllLines(optFile);
                // The first line is the mode flag, where 1 means windowed and any other integer
                // means full screen; the second line is a resolution value.
                if (lines.Length >= 2 && int.TryParse(lines[0], out int modeFlag) &&
                    int.TryParse(lines[1], out int resolutionValue))
                {
                    isWindowedMode = modeFlag == 1;
                    WindowedModeCheckBox.IsChecked = isWindowedMode;
                    // This is stored before the lookup and replaced below when the value is not in
                    // the list.
                    selectedResolutionValue = resolutionValue;

                    var resolution = resolutions.Find(r => r.value == resolutionValue);
                    // Find returns (0, 0, 0) when nothing matches, so a listed entry whose three
                    // fields are all zero also takes the not-found branch.
                    if (!resolution.Equals(default((int, int, int))))
                    {
                        // IndexOf returns the first entry equal to the whole tuple, which is the
                        // same entry Find returned.
                        var comboIndex = resolutions.IndexOf(resolution);
                        if (comboIndex >= 0)
                        {
                            ResolutionComboBox.SelectedIndex = comboIndex;
                        }
                        else
                        {
                            ResolutionComboBox.SelectedIndex = 0;
                            selectedResolutionValue = resolutions[0].value;
                        }
                    }
                    else
                    {
                        // An unknown saved value is replaced with the first entry's value, so the
                        // next save writes a value that is in the list.
                        ResolutionComboBox.SelectedIndex = 0;
                        selectedResolutionValue = resolutions[0].value;
                    }
                }
                else
                {
                    // Fallback to defaults
                    isWindowedMode = true;
                    WindowedModeCheckBox.IsChecked = true;
                    ResolutionComboBox.SelectedIndex = 0;
                    selectedResolutionValue = resolutions[0].value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                isWindowedMode = true;
                WindowedModeCheckBox.IsChecked = true;
                ResolutionComboBox.SelectedIndex = 0;
                selectedResolutionValue = resolutions[0].value;
            }
        }

        private void SaveSettings()
        {
            try
            {
                var optFile = Path.Combine(Directory.GetCurrentDirectory(), "AutopatchOption.opt");
                // Overwrites the file with the same two-line layout that LoadSettings parses, for
                // example "1" and "22".
                File.WriteAllLines(optFile, new[]
                {
                    isWindowedMode ? "1" : "0",
                    selectedResolutionValue.ToString()
                });
                
                MessageBox.Show("Settings saved successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Pressing the left button on the title bar lets the borderless window be dragged.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saving leaves the window open; only the close button closes it.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void ResolutionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the combo items raises this event with index -1, and the guard stops that
            // index from being used in the list.
            if (ResolutionComboBox.SelectedIndex >= 0)
            {
                selectedResolutionValue = resolutions[ResolutionComboBox.SelectedIndex].value;
            }
        }

        /// <summary>
        /// Setting IsChecked in LoadSettings also raises these handlers, which set the same value
        /// LoadSettings has already stored.
        /// </summary>
        private void WindowedModeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            isWindowedMode = true;
        }

        private void WindowedModeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            isWindowedMode = false;
        }

        // Apply loaded theme Color resources to the settings window
        private void SetColorResource(string key, string hex)
        {
            // A blank value leaves the existing resource in place.
            if (string.IsNullOrWhiteSpace(hex)) return;
            // Only keys already defined in the window's resources are replaced, and unknown keys
            // are ignored; an unparsable colour throws to ApplyThemeFromConfig, which shows the
            // error.
            if (this.Resources.Contains(key)) this.Resources[key] = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
        }

        private void SetBrushResource(string key, string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return;
            // Each call creates a new brush, so elements that use the key through a dynamic
            // reference pick up the change.
            if (this.Resources.Contains(key)) this.Resources[key] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }
    }
}
