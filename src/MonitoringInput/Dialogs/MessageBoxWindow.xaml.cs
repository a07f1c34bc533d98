/*
 * Shows a modal message box with the layout of MessageBox when an owner window is given. Each
 * static Show overload uses the system MessageBox when owner is null. Otherwise it creates a
 * window, gives it a MessageBoxViewModel built from the same arguments, and calls show. show
 * blocks in ShowDialog, reads the view model's DialogResult, and then closes and disposes the
 * window. The view model builds its buttons only in ContentRendered, so the controls exist before
 * focus is set. Every Show overload and show take one static lock.
 */
using System;
using System.Windows;

namespace MonitoringInput.Dialogs
{
    /// <summary>
    /// Вью модель
    /// </summary>
    public partial class MessageBoxWindow : IDisposable
    {
        /// <summary>
        /// The view model is the DataContext. A DataContext of any other type reads as null.
        /// </summary>
        public MessageBoxViewModel ViewModel
        {
            get { return DataContext as MessageBoxViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxWindow()
        {
            // The handler is attached before InitializeComponent, so the first render is not
            // missed.
            this.ContentRendered += MessageBoxWindow_ContentRendered; 
            this.InitializeComponent();
        }

        /// <summary>
        /// отрисовка компонента
        /// </summary>
        private void MessageBoxWindow_ContentRendered(object sender, EventArgs e)
        {
            // The handler detaches itself so that Init runs only once. ViewModel must be set
            // before the first render; the Show overloads set it before calling ShowDialog.
            this.ContentRendered -= MessageBoxWindow_ContentRendered;
            ViewModel.Init();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // A second call returns here, because the first call set ViewModel to null.
            if (ViewModel == null)
                return;

            ViewModel.Dispose();
            ViewModel = null;
        }

        #region Статические методы
        /// <summary>
        /// One lock is shared by every Show overload and by show. It is reentrant on the same
        /// thread, so show can take it again inside Show. It stays held during ShowDialog, so a
        /// Show call from another thread waits until the dialog closes.
        /// </summary>
        private static object __locker = new object();
        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Родитель</param>
        /// <param name="messageBoxText">Текст сообщения</param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            lock (__locker)
            {
                // With no owner, the standard MessageBox shows the same text and returns its
                // result directly.
                if (owner == null)
                    return MessageBox.Show(messageBoxText);

                var wind = new MessageBoxWindow { Owner = owner };
                wind.ViewModel = new MessageBoxViewModel(wind, messageBoxText);

                return show(wind);
            }
        }

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Родитель</param>
        /// <param name="messageBoxText">Текст сообщения</param>
        /// <param name="caption">Наименвоание</param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            lock (__locker)
            {
                if (owner == null)
                    return MessageBox.Show(messageBoxText, caption);

                var wind = new MessageBoxWindow { Owner = owner };
                wind.ViewModel = new MessageBoxViewModel(wind, messageBoxText, caption);

                return show(wind);
            }
        }

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Родитель</param>
        /// <param name="messageBoxText">Текст сообщения</param>
        /// <param name="caption">Наименвоание</param>
        /// <param name="button">Кнопки</param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            lock (__locker)
            {
                if (owner == null)
                    return MessageBox.Show(messageBoxText, caption, button);

                var wind = new MessageBoxWindow { Owner = owner };
                wind.ViewModel = new MessageBoxViewModel(wind, messageBoxText, caption, button);

                return show(wind);
            }
        }


        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Родитель</param>
        /// <param name="messageBoxText">Текст сообщения</param>
        /// <param name="caption">Наименвоание</param>
        /// <param name="button">Кнопки</param>
        /// <param name="icon">Иконка</param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            lock (__locker)
            {
                if (owner == null)
                    return MessageBox.Show(messageBoxText, caption, button, icon);

                var wind = new MessageBoxWindow { Owner = owner };
                wind.ViewModel = new MessageBoxViewModel(wind, messageBoxText, caption, button, icon);

                return show(wind);
            }
        }

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Родитель</param>
        /// <param name="messageBoxText">Текст сообщения</param>
        /// <param name="caption">Наименвоание</param>
        /// <param name="button">Кнопки</param>
        /// <param name="icon">Иконка</param>
        /// <param name="defaultResult">По умолчанию</param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            lock (__locker)
            {
                if (owner == null)
                    return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);

                var wind = new MessageBoxWindow { Owner = owner };
                wind.ViewModel = new MessageBoxViewModel(wind, messageBoxText, caption, button, icon, defaultResult);

                return show(wind);
            }
        }

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="win">диалог</param>
        /// <returns>результат</returns>
        [System.Security.SecurityCritical]
        private static MessageBoxResult show(MessageBoxWindow win)
        {
            lock (__locker)
            {
                win.ShowDialog();
                // DialogResult is read before Dispose, because Dispose clears ViewModel.
                var result = win.ViewModel.DialogResult;
                win.Close();
                win.Dispose();
                return result;
            }
        }

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Родитель</param>
        /// <param name="messageBoxText">Текст сообщения</param>
        /// <param name="caption">Наименвоание</param>
        /// <param name="button">Кнопки</param>
        /// <param name="icon">Иконка</param>
        /// <param name="defaultResult">По умолчанию</param>
        /// <param name="openFileInFolder">Кнопка для открытия папки</param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, string openFileInFolder)
        {
            lock (__locker)
            {
                // The system MessageBox has no folder button, so without an owner openFileInFolder
                // is not used.
                if (owner == null)
                    return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);

                var wind = new MessageBoxWindow { Owner = owner };
                wind.ViewModel = new MessageBoxViewModel(wind, messageBoxText, caption, button, icon, defaultResult, openFileInFolder);

                return show(wind);
            }
        }
        #endregion

    }
}
