/*
 * Drives the MessageBoxWindow. It holds the caption, the text, the icon and the Button objects
 * that the window shows, and it stores the pressed button's result in DialogResult. The
 * constructors only store their arguments. Init, which the window calls after its content is
 * rendered, builds the icon and the buttons and sets the keyboard focus. A button press parses its
 * CommandParameter into DialogResult and hides the owner, and MessageBoxWindow.show then reads
 * that value. If a file path is given, the window's OpenFileInFolder button is shown; it hides the
 * dialog and opens Explorer with the file selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Shared;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Dialogs
{
    public class MessageBoxViewModel : BasePropertyChanged, IDisposable
    {
         #region Поля, свойства
        private string _caption;
        public string Caption { get { return _caption; } set { _caption = value; RaisePropertyChanged("Caption"); } }

        private BitmapImage _iconImage;
        public BitmapImage IconImage { get { return _iconImage; } set { _iconImage = value; RaisePropertyChanged("IconImage"); } }

        private string _text;
        public string Text { get { return _text; } set { _text = value; RaisePropertyChanged("Text"); } }

        private ObservableCollection<Button> _buttonCollection;
        public ObservableCollection<Button> ButtonCollection { get { return _buttonCollection; } set { _buttonCollection = value; RaisePropertyChanged("ButtonCollection"); } }

        /// <summary>
        /// The constructor sets this to Cancel. createButtons then replaces it with the result
        /// returned when no button is pressed: OK for OK, Cancel for OKCancel and YesNoCancel, No
        /// for YesNo.
        /// </summary>
        public MessageBoxResult DialogResult { get; set; }

        public DelegateCommand PressButtonCommand { get; set; }
        private void onPressButtonCommand(object data)
        {
            // data is the button's CommandParameter, a MessageBoxResult. Its ToString gives the
            // member name, for example "Yes", which is parsed back into the enum.
            this.DialogResult = (MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), data.ToString());

            // The window is only hidden here. show reads DialogResult and then closes and disposes
            // it.
            this._owner.Hide();
        }

        public DelegateCommand OpenFileInFolderCommand { get; set; }
        private void onOpenFileInFolderCommand(object data)
        {
            // DialogResult is not changed here, so the caller gets the result that createButtons
            // set for a close without a button press.
            this._owner.Hide();

            Process p = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Normal,
                FileName = "explorer",
                Arguments = "/n, /select, \"" + data + "\""
            };
            p.StartInfo = startInfo;
            p.Start();
            // This releases only the Process object; the Explorer window that was started stays
            // open.
            p.Dispose();
        }
        #region Дополнительные поля
        /// <summary>
        /// Error and Stop share the value of Hand, Warning shares Exclamation, and Information
        /// shares Asterisk, so every MessageBoxImage value finds an entry. None maps to no image.
        /// </summary>
        private Dictionary<MessageBoxImage, BitmapImage> icons = new Dictionary<MessageBoxImage, BitmapImage>
		{
			{ MessageBoxImage.None, null },
			{ MessageBoxImage.Hand, new BitmapImage(new Uri("/MonitoringInput;component/Images/Error48.png", UriKind.RelativeOrAbsolute)) },
			{ MessageBoxImage.Exclamation, new BitmapImage(new Uri("/MonitoringInput;component/Images/Warning48.png", UriKind.RelativeOrAbsolute)) },
            { MessageBoxImage.Asterisk, new BitmapImage(new Uri("/MonitoringInput;component/Images/Information48.png", UriKind.RelativeOrAbsolute)) },
            { MessageBoxImage.Question, new BitmapImage(new Uri("/MonitoringInput;component/Images/Question48.png", UriKind.RelativeOrAbsolute)) },
        };

        /// <summary>
        /// null means the constructor chain received no icon.
        /// </summary>
        private MessageBoxImage? _icon = null;

        /// <summary>
        /// null means no default button was requested; in that case focus goes to the first button.
        /// </summary>
        private MessageBoxResult? _defaultResult = null;
        #endregion
        #endregion

        #region MessageBoxViewModel
        /// <summary>
        /// Every public constructor chain runs this first, so the collection and the commands exist
        /// before any argument is stored.
        /// </summary>
        private MessageBoxViewModel()
        {
            ButtonCollection = new ObservableCollection<Button>();
            this.PressButtonCommand = new DelegateCommand(onPressButtonCommand);
            this.OpenFileInFolderCommand = new DelegateCommand(onOpenFileInFolderCommand);
            DialogResult = MessageBoxResult.Cancel;
        }
        /// <summary>
        /// The window whose Hide, Dispatcher and OpenFileInFolder control this class uses.
        /// </summary>
        private MessageBoxWindow _owner;
        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxViewModel(MessageBoxWindow owner, string messageBoxText)
            : this()
        {
            this._owner = owner;
            Text = messageBoxText;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxViewModel(MessageBoxWindow owner, string messageBoxText, string caption)
            : this(owner, messageBoxText)
        {
            Caption = caption;
        }

        private MessageBoxButton? _button;
        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxViewModel(MessageBoxWindow owner, string messageBoxText, string caption, MessageBoxButton button)
            : this(owner, messageBoxText, caption)
        {
            _button = button;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxViewModel(MessageBoxWindow owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            : this(owner, messageBoxText, caption, button)
        {
            _icon = icon;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxViewModel(MessageBoxWindow owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
            : this(owner, messageBoxText, caption, button, icon)
        {
            _defaultResult = defaultResult;
        }

        private string _openFileInFolder;
        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxViewModel(MessageBoxWindow owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, string openFileInFolder)
            : this(owner, messageBoxText, caption, button, icon, defaultResult)
        {
            _openFileInFolder = openFileInFolder;
        }
        #endregion

        #region Init
        /// <summary>
        /// Инит
        /// </summary>
        public void Init()
        {
            // Runs once, from the window's ContentRendered handler, so the owner's controls exist
            // when focus is set.
            this.createIcon();
            this.createButtons();
        }

        /// <summary>
        /// Создать иконку
        /// </summary>
        private void createIcon()
        {
            // If no icon was passed, IconImage stays null, just as with None.
            if (!_icon.HasValue)
                return;

            IconImage = icons[_icon.Value];
        }

        /// <summary>
        /// Создать кнопки
        /// </summary>
        private void createButtons()
        {
            Button btn;

            // If no button set was passed, a single OK button is used.
            if (!_button.HasValue)
                _button = MessageBoxButton.OK;

            // The Dispatcher.Invoke calls below run on the UI thread that Init runs on, and they
            // finish before returning. So this flag is already set when it is checked after the
            // switch.
            var isFocused = false;

            switch (_button)
            {
                case MessageBoxButton.OK:
                    // The single OK button is both IsDefault and IsCancel, so Enter and Esc both
                    // press it.
                    this.DialogResult = MessageBoxResult.OK;
                    btn = this.createButton("OK", MessageBoxResult.OK, true, true);
                    // The focus lambda runs only when defaultResult names a button in this set.
                    // For example, Yes with OKCancel matches nothing, and focus falls to the first
                    // button.
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.OK)
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    break;

                case MessageBoxButton.OKCancel:
                    DialogResult = MessageBoxResult.Cancel;
                    // OK is the Enter button, and Cancel, created next, is the Esc button.
                    btn = this.createButton("OK", MessageBoxResult.OK, true, false);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.OK)
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    btn = this.createButton("Отмена", MessageBoxResult.Cancel, false, true);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.Cancel)
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    break;

                case MessageBoxButton.YesNo:
                    this.DialogResult = MessageBoxResult.No;
                    // Yes answers Enter, and No, created next, answers Esc. The close default is
                    // also No.
                    btn = this.createButton("Да", MessageBoxResult.Yes, true, false);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.Yes)
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    btn = this.createButton("Нет", MessageBoxResult.No, false, true);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.No)
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    break;

                case MessageBoxButton.YesNoCancel:
                    this.DialogResult = MessageBoxResult.Cancel;
                    btn = this.createButton("Да", MessageBoxResult.Yes, true, false);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.Yes) 
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    // In the three-button set, No is neither the default nor the cancel button;
                    // Yes takes Enter and Cancel takes Esc.
                    btn = this.createButton("Нет", MessageBoxResult.No, false, false);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.No) 
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    btn = this.createButton("Отмена", MessageBoxResult.Cancel, false, true);
                    if (_defaultResult.HasValue && _defaultResult.Value == MessageBoxResult.Cancel)
                        _owner.Dispatcher.Invoke((DispatcherDelegate)(() => { btn.Focus(); Keyboard.Focus(btn); isFocused = true; }));
                    break;
            }

            // When a default button was focused above, the method returns early and this button
            // keeps the focus it takes here. Otherwise the first button takes focus below.
            if (!string.IsNullOrEmpty(_openFileInFolder))
            {
                this._owner.OpenFileInFolder.Visibility = Visibility.Visible;
                this._owner.OpenFileInFolder.Focus();
                Keyboard.Focus(_owner.OpenFileInFolder);
                this._owner.OpenFileInFolder.Command = this.OpenFileInFolderCommand;
                this._owner.OpenFileInFolder.CommandParameter = _openFileInFolder;
            }

            if (isFocused)
                return;

            // Each of the four handled button sets adds at least one button, so First finds the
            // button created first: OK or Yes.
            btn = ButtonCollection.First();
            _owner.Dispatcher.Invoke((DispatcherDelegate)(() =>
                        {
                            btn.Focus();
                            isFocused = true;
                            Keyboard.Focus(btn);
                        }
            ));
        }

        /// <summary>
        /// Создать кнопку
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="result">Результат</param>
        /// <param name="isDefault">По умолчанию</param>
        /// <param name="isCancel">Кнопка отмены</param>
        /// <returns></returns>
        private Button createButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            // CommandParameter carries the MessageBoxResult that onPressButtonCommand parses into
            // DialogResult.
            var btn = new Button
            {
                Content = text,
                IsDefault = isDefault,
                IsCancel = isCancel,
                Command = this.PressButtonCommand,
                CommandParameter = result,
                Margin = new Thickness(5),
                Width = 80,
                Height = 25,
                Focusable = true,
            };

            // Buttons keep their creation order in the collection, which is the order the code
            // above relies on for First.
            ButtonCollection.Add(btn);

            return btn;
        }
        #endregion

        /// <summary>
        /// Очистка
        /// </summary>
        public void Dispose()
        {
            // MessageBoxWindow.Dispose calls this after show has read DialogResult.
            icons.Clear();
            ButtonCollection.Clear();
        }
    }
}
