/*
 * Keeps one shared background brush for the whole window and swaps it to match the view being
 * shown. The static constructor loads every background image once and maps each view type to the
 * setter for its picture. SetBrush looks up the exact type and falls back to the default picture.
 * Each setter updates CurrentBrush and then raises BackgroundChanged so listeners can repaint.
 * CurrentBrush starts as the login picture without raising the event, so a listener should read it
 * once when it subscribes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ObreFen.WPF;

namespace ObreFen.WPF
{
    public static class BackgroundManager
    {
        private static readonly Brush _loginBrush;
        private static readonly Brush _lobbyBrush;
        private static readonly Brush _mainMenuBrush;
        private static readonly Brush _defaultBrush;
        private static readonly Brush _detailedDefaultBackground;

        /// <summary>
        /// This is a static event, so this class keeps its subscribers referenced until they
        /// unsubscribe.
        /// </summary>
        public static event Action<Brush> BackgroundChanged;
        public static Brush CurrentBrush { get; private set; }

        /// <summary>
        /// Keyed by exact control type, so a subclass of a listed view has no entry of its own and
        /// gets the default picture.
        /// </summary>
        private static Dictionary<Type, Action> _typeActionsDictionary = new Dictionary<Type, Action>();

        static BackgroundManager()
        {
            // Pack URIs point to images built into the application. All of them load on the first
            // use of this class.
            var loginPicture = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Backgrounds/LoginBackground.jpg"));
            // A visual of two stacked grids: solid black underneath and the picture at half
            // opacity on top. The picture therefore shows darkened over black rather than letting
            // the window show through.
            _loginBrush = new VisualBrush(
                new System.Windows.Controls.Grid
                {
                    Width = loginPicture.Width,
                    Height = loginPicture.Height,
                    Children =
                        {
                            new System.Windows.Controls.Grid
                            {
                                Background = new SolidColorBrush(Colors.Black)
                            },
                            new System.Windows.Controls.Grid
                            {
                                Background = new ImageBrush(loginPicture)
                                {
                                    Stretch = Stretch.UniformToFill,
                                                                    // Set the Opacity property for transparency (0 to 1)
                                                                    Opacity = 0.5
                                }
                            }
                        }
                });

            _lobbyBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Backgrounds/LobbyBackground.jpg"))) { Stretch = Stretch.UniformToFill };
            _mainMenuBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Backgrounds/MainMenuBackground.jpg"))) { Stretch = Stretch.UniformToFill };
            _defaultBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Backgrounds/DefaultBackground.jpg"))) { Stretch = Stretch.UniformToFill };
            _detailedDefaultBackground = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Backgrounds/DetailedDefaultBackground.jpg"))) { Stretch = Stretch.UniformToFill };
            // Set directly rather than through SetLoginBrush, so no event fires at startup.
            CurrentBrush = _loginBrush;

            // Add throws on a repeated key, so each view type may appear only once. Several views
            // can share one setter.
            _typeActionsDictionary.Add(typeof(LoginControl), SetLoginBrush);
            _typeActionsDictionary.Add(typeof(MainViewControl), SetMainMenuBrush);
            _typeActionsDictionary.Add(typeof(ScenarioControl), SetDefaultBrush);
            _typeActionsDictionary.Add(typeof(EditScenarioControl), SetDefaultBrush);
            _typeActionsDictionary.Add(typeof(SystemSettingsControl), SetDefaultBrush);
            _typeActionsDictionary.Add(typeof(LobbyControl), SetLobbyBrush);
            _typeActionsDictionary.Add(typeof(DynamicResultsControl), SetLobbyBrush);
            _typeActionsDictionary.Add(typeof(GameHistoryControl), SetLobbyBrush);
            _typeActionsDictionary.Add(typeof(GameStatsResultsControl), SetLobbyBrush);
            _typeActionsDictionary.Add(typeof(ApplicationSettingsControl), SetLobbyBrush);
            _typeActionsDictionary.Add(typeof(ClientBaseControl), SetLobbyBrush);
            _typeActionsDictionary.Add(typeof(GameSessionControl), SetDetailedDefaultBackground);
            _typeActionsDictionary.Add(typeof(AboutDevicesControl), SetDefaultBrush);
        }

        public static void SetBrush(Type controlType)
        {
            // A view type with no entry gets the default picture, the same one ScenarioControl
            // gets.
            if(!_typeActionsDictionary.ContainsKey(controlType))
            {
                SetDefaultBrush();
                return;
            }

            _typeActionsDictionary[controlType]?.Invoke();
        }

        public static void SetLoginBrush()
        {
            // Every setter raises the event even when its brush is already current, so listeners
            // must cope with repeats.
            CurrentBrush = _loginBrush;
            BackgroundChanged?.Invoke(CurrentBrush);
        }

        public static void SetLobbyBrush()
        {
            CurrentBrush = _lobbyBrush;
            BackgroundChanged?.Invoke(CurrentBrush);
        }

        public static void SetMainMenuBrush()
        {
            CurrentBrush = _mainMenuBrush;
            BackgroundChanged?.Invoke(CurrentBrush);
        }

        public static void SetDefaultBrush()
        {
            CurrentBrush = _defaultBrush;
            BackgroundChanged?.Invoke(CurrentBrush);
        }

        public static void SetDetailedDefaultBackground()
        {
            CurrentBrush = _detailedDefaultBackground;
            BackgroundChanged?.Invoke(CurrentBrush);
        }
    }
}
