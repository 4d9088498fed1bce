/*
 * A WPF launcher window: on construction it applies a config.ini (writing defaults first if
 * absent), then checks a remote patch list, downloads and extracts each numbered zip patch newer
 * than the locally recorded number, and finally enables a button that starts the game and closes
 * the launcher. ApplyThemeFromConfig fills the caption fields that CheckAndUpdatePatches and
 * StartButton_Click later display, so it must run first; every use of those fields has a ??
 * fallback in case it stopped early. The config lives beside the executable, while the patch
 * counter, downloaded zips, extracted files and game executable all use paths relative to the
 * current directory. ProgressBarWidthConverter turns a progress value into a bar width for XAML
 * bindings.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Windows;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameLauncher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Root of the patch server; the list and file URLs below are built by plain concatenation,
        /// so it needs its trailing slash.
        /// </summary>
        private const string ServerUrl = "http://203.0.113.10/mxpatch/";
        private const string PatchListUrl = ServerUrl + "mxpatchlist.txt";
        private const string PatchFileUrlBase = ServerUrl + "file/";
        /// <summary>
        /// Relative path, so it resolves against the process's current directory rather than the
        /// executable folder used for config.ini; it holds the last installed patch number as plain
        /// text.
        /// </summary>
        private const string LocalPatchFile = "mxpatch.txt";
        /// <summary>
        /// Also relative; StartButton_Click checks for and starts it from the current directory.
        /// </summary>
        private const string GameExecutable = "MHClient-Connect.exe";

        /// <summary>
        /// These captions come from the [Text] section. They stay null if ApplyThemeFromConfig
        /// throws before assigning them, which is why each later use supplies a literal fallback.
        /// </summary>
        private string Text_StatusChecking;
        private string Text_StatusUpToDate;
        private string Text_StatusErrorPrefix;
        private string Text_StatusStartingGame;
        private string Text_StatusGameNotFound;
        private string BtnText_Updating;
        private string BtnText_StartGame;
        private string BtnText_StartAnyway;
        private string BtnText_Starting;
        private string BtnText_Error;
        private string BtnText_GameNotFound;

        /// <summary>
        /// ApplyThemeFromConfig runs before CheckAndUpdatePatches so the captions shown during
        /// patching are already loaded. CheckAndUpdatePatches is async void and catches its own
        /// errors, so patch failures never reach this catch.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                ApplyThemeFromConfig();
                CheckAndUpdatePatches();
            }
            catch (Exception ex)
            {
                // When there is no inner exception, the ?. yields null, and concatenating null
                // adds nothing.
                MessageBox.Show("Initialization error: " + ex.Message + "\n" + ex.InnerException?.Message, "Error");
            }
        }

        /// <summary>
        /// Reads image/Autopatch/config.ini beside the executable, writing a default file when none
        /// exists. It then pushes colors into window resources, hero values into the header, and
        /// texts into labels, caption fields and the patch-notes list. Any exception stops the
        /// remaining steps and shows a message box.
        /// </summary>
        private void ApplyThemeFromConfig()
        {
            try
            {
                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                var configDir = Path.Combine(baseDir, "image", "Autopatch");
                // CreateDirectory does nothing when the folder already exists, so it can run on
                // every start without a check.
                Directory.CreateDirectory(configDir);
                var configFile = Path.Combine(configDir, "config.ini");

                if (!File.Exists(configFile))
                {
                    // Written only when the file is missing; an existing file is never merged with
                    // new keys, so keys absent from it fall back to the literals passed to the Get
                    // calls below.
                    File.WriteAllText(configFile,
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
                        "ProgressGlow=#00C853\r\n\r\n" +

                        "[Hero]\r\n" +
                        "Image=riot_hero.png\r\n" +
                        "Title=NOVA REALM\r\n" +
                        "Subtitle=ALDELIX LAUNCHER\r\n\r\n" +

                        "[Text]\r\n" +
                        "PlayTitle=PLAY\r\n" +
                        "GameName=Nova Realm\r\n" +
                        "Footer=Nova Realm Game Launcher v2.0\r\n\r\n" +

                        "StatusChecking=Checking for updates...\r\n" +
                        "StatusUpToDate=Game is up to date!\r\n" +
                        "StatusErrorPrefix=Error:\r\n" +
                        "StatusStartingGame=Starting game...\r\n" +
                        "StatusGameNotFound=Error: game.exe not found!\r\n\r\n" +

                        "ButtonUpdating=UPDATING...\r\n" +
                        "ButtonStartGame=START GAME\r\n" +
                        "ButtonStartAnyway=START ANYWAY\r\n" +
                        "ButtonStarting=STARTING...\r\n" +
                        "ButtonError=ERROR\r\n" +
                        "ButtonGameNotFound=GAME NOT FOUND\r\n" +
                        "SettingsButton=SETTINGS\r\n\r\n" +

                        "PatchNotesTitle=LATEST PATCH NOTES\r\n" +
                        "PatchNote1=Improved AldeLix system stability.\r\n" +
                        "PatchNote2=Updated Nova Realm client files.\r\n" +
                        "PatchNote3=Minor bug fixes and security updates.\r\n"
                    );
                }

                // Helper lambdas for INI parsing
                (Func<string, string, string> GetThemeStr, Func<string, string, string> GetHeroStr, Func<string, string, string> GetTextStr) = LoadIniConfig(configFile);

                // === 1. Apply Themes ===
                SetColorResource("ColorPrimary", GetThemeStr("Primary", "#FF6200EE"));
                // If PrimaryHover is missing or blank, the hover color is Primary darkened by 25%.
                // For example, #FF6200EE gives R 98→73 (0x49) and B 238→178 (0xB2), so the result
                // is #FF4900B2. DarkenHex runs even when the key is present, because arguments are
                // evaluated before the call.
                SetColorResource("ColorPrimaryHover", GetThemeStr("PrimaryHover", DarkenHex(GetThemeStr("Primary", "#FF6200EE"), 0.25)));
                // The pressed color follows the same rule with 45% darkening; the default file
                // sets PrimaryPressed, so the derived value only matters when that key is removed
                // or left blank.
                SetColorResource("ColorPrimaryPressed", GetThemeStr("PrimaryPressed", DarkenHex(GetThemeStr("Primary", "#FF6200EE"), 0.45)));

                // The settings colors use the same pattern with 20% and 40% darkening for hover
                // and pressed.
                SetColorResource("ColorSettings", GetThemeStr("Settings", "#FF0288D1"));
                SetColorResource("ColorSettingsHover", GetThemeStr("SettingsHover", DarkenHex(GetThemeStr("Settings", "#FF0288D1"), 0.2)));
                SetColorResource("ColorSettingsPressed", GetThemeStr("SettingsPressed", DarkenHex(GetThemeStr("Settings", "#FF0288D1"), 0.4)));

                SetColorResource("ColorTitleBar", GetThemeStr("TitleBar", "#FF1A237E"));
                SetColorResource("ColorCardBg", GetThemeStr("CardBg", "#FF0D1421"));
                SetColorResource("ColorBorder", GetThemeStr("Border", "#FF2196F3"));
                SetColorResource("ColorText", GetThemeStr("Text", "#FFFFFFFF"));

                SetColorResource("ColorTrack", GetThemeStr("Track", "#FF2A2A2A"));
                SetColorResource("ColorTrackBorder", GetThemeStr("TrackBorder", "#FF3F3F3F"));

                SetColorResource("ColorProgressStart", GetThemeStr("ProgressStart", "#FF00C853"));
                SetColorResource("ColorProgressEnd", GetThemeStr("ProgressEnd", "#FF00E676"));
                // The glow falls back to the configured ProgressStart rather than a fixed color,
                // so setting only ProgressStart recolors both.
                SetColorResource("ColorProgressGlow", GetThemeStr("ProgressGlow", GetThemeStr("ProgressStart", "#FF00C853")));

                // Also update Brush resources
                SetBrushResource("BrushText", GetThemeStr("Text", "#FFFFFFFF"));
                // Each brush uses the same key and fallback as its Color counterpart above; keys
                // the window does not declare are skipped inside SetBrushResource.
                SetBrushResource("BrushCardBg", GetThemeStr("CardBg", "#FF0D1421"));
                SetBrushResource("BrushBorder", GetThemeStr("Border", "#FF2196F3"));
                SetBrushResource("BrushTitleBar", GetThemeStr("TitleBar", "#FF1A237E"));
                SetBrushResource("BrushPrimary", GetThemeStr("Primary", "#FF6200EE"));
                SetBrushResource("BrushPrimaryHover", GetThemeStr("PrimaryHover", DarkenHex(GetThemeStr("Primary", "#FF6200EE"), 0.25)));
                SetBrushResource("BrushPrimaryPressed", GetThemeStr("PrimaryPressed", DarkenHex(GetThemeStr("Primary", "#FF6200EE"), 0.45)));
                SetBrushResource("BrushSettings", GetThemeStr("Settings", "#FF0288D1"));
                SetBrushResource("BrushSettingsHover", GetThemeStr("SettingsHover", DarkenHex(GetThemeStr("Settings", "#FF0288D1"), 0.2)));
                SetBrushResource("BrushSettingsPressed", GetThemeStr("SettingsPressed", DarkenHex(GetThemeStr("Settings", "#FF0288D1"), 0.4)));
                SetBrushResource("BrushTrack", GetThemeStr("Track", "#FF2A2A2A"));
                SetBrushResource("BrushTrackBorder", GetThemeStr("TrackBorder", "#FF3F3F3F"));

                // === 2. Apply Hero Settings ===
                var heroImgName = GetHeroStr("Image", "riot_hero.png");
                // The image name is looked up in the config folder; Path.Combine returns a rooted
                // name unchanged, so an absolute path also works. If the file is missing,
                // HeroImage keeps whatever it already shows.
                var heroImgPath = Path.Combine(configDir, heroImgName);
                if (File.Exists(heroImgPath))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(heroImgPath, UriKind.Absolute);
                    // OnLoad reads the whole image during EndInit, so the file is not held open
                    // afterwards.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    HeroImage.Source = bitmap;
                }

                HeroTitleText.Text = GetHeroStr("Title", "NOVA REALM");
                HeroSubtitleText.Text = GetHeroStr("Subtitle", "ALDELIX LAUNCHER");

                // === 3. Apply Texts ===
                PlayTitleText.Text = GetTextStr("PlayTitle", "PLAY");
                GameNameText.Text = GetTextStr("GameName", "Nova Realm");
                FooterText.Text = GetTextStr("Footer", "Nova Realm Game Launcher v2.0");
                SettingsButton.Content = GetTextStr("SettingsButton", "SETTINGS");

                // Stored in fields because the patching and start handlers show these later, after
                // this method has returned.
                Text_StatusChecking = GetTextStr("StatusChecking", "Checking for updates...");
                Text_StatusUpToDate = GetTextStr("StatusUpToDate", "Game is up to date!");
                Text_StatusErrorPrefix = GetTextStr("StatusErrorPrefix", "Error:");
                Text_StatusStartingGame = GetTextStr("StatusStartingGame", "Starting game...");
                Text_StatusGameNotFound = GetTextStr("StatusGameNotFound", "Error: game.exe not found!");

                BtnText_Updating = GetTextStr("ButtonUpdating", "UPDATING...");
                BtnText_StartGame = GetTextStr("ButtonStartGame", "START GAME");
                BtnText_StartAnyway = GetTextStr("ButtonStartAnyway", "START ANYWAY");
                BtnText_Starting = GetTextStr("ButtonStarting", "STARTING...");
                BtnText_Error = GetTextStr("ButtonError", "ERROR");
                BtnText_GameNotFound = GetTextStr("ButtonGameNotFound", "GAME NOT FOUND");

                // Initialize Status and Button strings from the configured texts
                StatusText.Text = Text_StatusChecking;
                StartButton.Content = BtnText_Updating;

                PatchNotesTitleText.Text = GetTextStr("PatchNotesTitle", "LATEST PATCH NOTES");
                PatchNotesList.Items.Clear();
                // Scans PatchNote1 through PatchNote20 in order. Gaps are allowed, so keys 1 and 3
                // give two bullets, and keys above 20 are ignored. The null fallback together with
                // the blank check skips missing or empty notes.
                for (int i = 1; i <= 20; i++)
                {
                    string pn = GetTextStr($"PatchNote{i}", null);
                    if (!string.IsNullOrWhiteSpace(pn))
                    {
                        PatchNotesList.Items.Add(new ListBoxItem { Content = "• " + pn });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Theme config error: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// A line-based INI reader. It skips blank lines and lines starting with ; or #, tracks the
        /// current [section], and splits key=value lines. Only Theme, Hero and Text entries are
        /// kept, each in its own case-insensitive dictionary; lines before any section or in other
        /// sections are dropped. The three returned lookups close over those dictionaries.
        /// </summary>
        private (Func<string, string, string> GetThemeStr, Func<string, string, string> GetHeroStr, Func<string, string, string> GetTextStr) LoadIniConfig(string path)
        {
            var themeDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var heroDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var textDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            string currentSection = "";
            foreach (var line in File.ReadAllLines(path))
            {
                var trimmed = line.Trim();
                // Colour values such as #6200EE survive because only whole lines starting with #
                // are skipped, not text after '='.
                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith(";") || trimmed.StartsWith("#")) continue;
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    // The name is trimmed inside the brackets, so "[ Theme ]" matches Theme.
                    currentSection = trimmed.Substring(1, trimmed.Length - 2).Trim();
                    continue;
                }
                // Splitting at the first '=' lets values contain '=': "Title=A=B" gives key Title
                // and value "A=B". Requiring eqIdx > 0 drops lines with no '=' or an empty key.
                int eqIdx = trimmed.IndexOf('=');
                if (eqIdx > 0)
                {
                    var key = trimmed.Substring(0, eqIdx).Trim();
                    var val = trimmed.Substring(eqIdx + 1).Trim();
                    // A repeated key overwrites the earlier one, so the last occurrence in the
                    // file wins.
                    if (currentSection.Equals("Theme", StringComparison.OrdinalIgnoreCase)) themeDict[key] = val;
                    else if (currentSection.Equals("Hero", StringComparison.OrdinalIgnoreCase)) heroDict[key] = val;
                    else if (currentSection.Equals("Text", StringComparison.OrdinalIgnoreCase)) textDict[key] = val;
                }
            }

            return (
                (key, fallback) => GetDictValue(themeDict, key, fallback),
                (key, fallback) => GetDictValue(heroDict, key, fallback),
                (key, fallback) => GetDictValue(textDict, key, fallback)
            );
        }

        internal static string GetDictValue(Dictionary<string, string> dict, string key, string fallback)
        {
            // A key that is present but blank counts as absent, so "Title=" yields the fallback.
            return dict.TryGetValue(key, out var val) && !string.IsNullOrWhiteSpace(val) ? val : fallback;
        }

        /// <summary>
        /// Scales R, G and B by (1 − factor) while keeping alpha, and returns #AARRGGBB. The byte
        /// cast truncates the product toward zero. Null or blank input, and anything ColorConverter
        /// cannot parse, is returned unchanged.
        /// </summary>
        private string DarkenHex(string hex, double factor)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(hex)) return hex;
                var color = (Color)ColorConverter.ConvertFromString(hex);
                // With a factor between 0 and 1 the product already stays within 0–255; the
                // Max/Min bound it for other factors.
                byte Clamp(byte b) => (byte)Math.Max(0, Math.Min(255, b * (1.0 - factor)));
                var darker = Color.FromArgb(color.A, Clamp(color.R), Clamp(color.G), Clamp(color.B));
                return $"#{darker.A:X2}{darker.R:X2}{darker.G:X2}{darker.B:X2}";
            }
            catch
            {
                return hex;
            }
        }

        /// <summary>
        /// Only replaces keys the window already declares; unknown keys are ignored. An unparseable
        /// hex makes ColorConverter throw, which ends ApplyThemeFromConfig at its catch.
        /// </summary>
        private void SetColorResource(string key, string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return;
            if (this.Resources.Contains(key))
            {
                this.Resources[key] = (Color)ColorConverter.ConvertFromString(hex);
            }
        }

        /// <summary>
        /// Same rules as SetColorResource, but stores a new SolidColorBrush instead of a Color.
        /// </summary>
        private void SetBrushResource(string key, string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return;
            if (this.Resources.Contains(key))
            {
                this.Resources[key] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while the left
            // button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the settings window closes.
                SettingsWindow settingsWindow = new SettingsWindow();
                settingsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Started from the constructor without being awaited. It disables the start button while
        /// patching. On success it shows the up-to-date captions; on any failure it shows the error
        /// message. Either way it re-enables the button, so the game can still be launched
        /// unpatched.
        /// </summary>
        private async void CheckAndUpdatePatches()
        {
            StartButton.IsEnabled = false;
            StartButton.Content = BtnText_Updating ?? "UPDATING...";
            StatusText.Text = Text_StatusChecking ?? "Checking for updates...";

            try
            {
                await UpdatePatchesAsync();
                StatusText.Text = Text_StatusUpToDate ?? "Game is up to date!";
                StartButton.Content = BtnText_StartGame ?? "START GAME";
                StartButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                StatusText.Text = $"{(Text_StatusErrorPrefix ?? "Error:")} {ex.Message}";
                StartButton.Content = BtnText_StartAnyway ?? "START ANYWAY";
                StartButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads the installed patch number, creating the file as 0 or resetting it to 0 when it
        /// does not parse. It then fetches the server list and installs every higher-numbered patch
        /// in ascending order. For example, local 3 with listed 2, 4 and 5 installs 4 and then 5,
        /// leaving the file at 5. Exceptions propagate to CheckAndUpdatePatches.
        /// </summary>
        private async Task UpdatePatchesAsync()
        {
            int currentPatch = 0;

            if (!File.Exists(LocalPatchFile))
            {
                File.WriteAllText(LocalPatchFile, "0");
            }
            else
            {
                string patchText = File.ReadAllText(LocalPatchFile).Trim();
                if (!int.TryParse(patchText, out currentPatch))
                {
                    currentPatch = 0;
                    File.WriteAllText(LocalPatchFile, "0");
                }
            }

            using (var client = new HttpClient())
            {
                string patchListContent = await client.GetStringAsync(PatchListUrl);
                // SortedDictionary orders entries by patch number, whatever their order in the
                // list text.
                var patches = new SortedDictionary<int, string>(ParsePatchList(patchListContent));
                foreach (var patch in patches)
                {
                    // Patches numbered at or below the installed one are skipped.
                    if (patch.Key > currentPatch)
                    {
                        StatusText.Text = $"Downloading patch {patch.Key}...";
                        StartButton.Content = $"PATCH {patch.Key}";
                        DownloadProgress.Visibility = Visibility.Visible;
                        ProgressText.Visibility = Visibility.Visible;

                        // Awaited so patches install strictly one after another; the continuation
                        // resumes on the UI thread, so the label updates around it are allowed.
                        await DownloadPatchAsync(patch.Value, patch.Key);

                        StatusText.Text = $"Extracting patch {patch.Key}...";
                        ProgressText.Text = "Extracting...";
                        ExtractPatch(patch.Value);

                        // Saved only after extraction succeeds, so a failure mid-run leaves the
                        // last finished patch recorded and the next run resumes after it.
                        File.WriteAllText(LocalPatchFile, patch.Key.ToString());
                        currentPatch = patch.Key;
                        StatusText.Text = $"Patch {patch.Key} installed!";
                        DownloadProgress.Value = 100;
                        ProgressText.Text = "100%";
                    }
                }
            }
        }

        /// <summary>
        /// Each line is "&lt;number&gt; &lt;filename&gt;" separated by one space. Lines with any
        /// other part count, such as names containing spaces, or a non-integer number are skipped,
        /// and for a repeated number the last line wins. Trim removes a trailing \r, so "1
        /// a.zip\r\n2 b.zip" gives {1: a.zip, 2: b.zip}.
        /// </summary>
        private Dictionary<int, string> ParsePatchList(string content)
        {
            var patches = new Dictionary<int, string>();
            var lines = content.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var parts = line.Trim().Split(' ');
                if (parts.Length == 2 && int.TryParse(parts[0], out int patchNum))
                {
                    patches[patchNum] = parts[1];
                }
            }
            return patches;
        }

        /// <summary>
        /// Streams PatchFileUrlBase plus the listed name to disk in 8 KB chunks.
        /// ResponseHeadersRead lets reading begin before the whole body arrives, and
        /// EnsureSuccessStatusCode throws on a non-success status before any file is created.
        /// </summary>
        private async Task DownloadPatchAsync(string patchFileName, int patchNumber)
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(PatchFileUrlBase + patchFileName, HttpCompletionOption.ResponseHeadersRead))
            using (var stream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
            using (var fileStream = File.Create(Path.GetFileName(patchFileName)))
            {
                var buffer = new byte[8192];
                // This is -1 when the server sends no Content-Length, in which case no progress is
                // reported.
                long totalBytes = response.Content.Headers.ContentLength ?? -1;
                long downloadedBytes = 0;

                while (true)
                {
                    int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0) break;
                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                    downloadedBytes += bytesRead;

                    if (totalBytes > 0)
                    {
                        // Dividing as double avoids integer truncation; for example, 4096 of 16384
                        // bytes gives 25.0.
                        double progress = (double)downloadedBytes / totalBytes * 100;
                        // Dispatcher.Invoke runs the update on the UI thread; when already on that
                        // thread it runs the delegate directly.
                        Dispatcher.Invoke(() =>
                        {
                            DownloadProgress.Value = progress;
                            ProgressText.Text = $"{progress:F1}%";
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Extracts the downloaded zip into the current directory, overwriting existing files, then
        /// deletes the zip. Any failure is rethrown with the patch name, which ends the update run
        /// before the patch number is saved; if extraction itself fails, the zip is not deleted.
        /// </summary>
        private void ExtractPatch(string patchFileName)
        {
            try
            {
                ZipFile.ExtractToDirectory(Path.GetFileName(patchFileName), ".", true);
                File.Delete(Path.GetFileName(patchFileName));
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to extract patch {patchFileName}: {ex.Message}");
            }
        }

        /// <summary>
        /// If the executable exists in the current directory, it disables the button, starts the
        /// process and queues the window to close. Otherwise it shows the not-found captions and
        /// leaves the button's enabled state unchanged. Any exception, such as a failed
        /// Process.Start, shows the error and re-enables the button.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(GameExecutable))
                {
                    StartButton.Content = BtnText_Starting ?? "STARTING...";
                    StartButton.IsEnabled = false;
                    StatusText.Text = Text_StatusStartingGame ?? "Starting game...";

                    Process.Start(GameExecutable);

                    // Queued at Background priority so the pending status and button changes
                    // render first; the sleep then holds the UI thread for one second before
                    // Close.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        System.Threading.Thread.Sleep(1000);
                        Close();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                else
                {
                    StatusText.Text = Text_StatusGameNotFound ?? "Error: game.exe not found!";
                    StartButton.Content = BtnText_GameNotFound ?? "GAME NOT FOUND";
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = $"{(Text_StatusErrorPrefix ?? "Error:")} {ex.Message}";
                StartButton.Content = BtnText_Error ?? "ERROR";
                StartButton.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// A multi-binding converter that expects [parent width, value, maximum], all as doubles, and
    /// returns width × value ÷ maximum; for example, 300 × 25 ÷ 100 = 75. A wrong count or type, or
    /// a maximum of 0 or less, yields 0.0.
    /// </summary>
    public class ProgressBarWidthConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 3 && values[0] is double parentWidth && values[1] is double progressValue && values[2] is double maximumValue)
            {
                if (maximumValue > 0)
                {
                    return parentWidth * (progressValue / maximumValue);
                }
            }
            return 0.0;
        }

        /// <summary>
        /// The binding is one-way only, so converting back is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
