/*
 * Runs an update from the main window. Once the window loads, a background task waits one second
 * and calls the shared FileUpdateManager's Install with a progress callback. The callback may
 * arrive off the UI thread, so each status and percent is passed to the dispatcher before the
 * label and progress bar change. The process then exits whether Install returns or throws.
 */
using FendeVel.Managers;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace FendeVel;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        CreateThread();
    }
    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
    }
    private void CreateThread()
    {
        // Runs off the UI thread so the wait and the install do not freeze the window.
        Task.Run(() =>
        {
            try
            {
                InstallHandle();
            }
            catch
            {
                // An install that throws is shown as an exit, as Install reports its own failures.
                FileUpdateHandle(FileUpdateStatus.Exit, 0);
            }
            finally
            {
                // Runs after success and failure alike, so the window never stays open once
                // Install ends.
                CloseApp();
            }
        });
    }
    private void InstallHandle()
    {
        Thread.Sleep(1000);
        FileUpdateManager.Instance.Install(FileUpdateHandle);
    }
    private void FileUpdateHandle(FileUpdateStatus status, int percent)
    {
        // Invoke blocks the worker until the UI update is done, so statuses show in the order they
        // are reported.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // A status with no matching branch leaves the label and bar unchanged.
            if (FileUpdateStatus.Start == status)
            {
                LabelUpdateStatus.Content = "Start";
                ProgressBarUpdate.Value = percent;
            }
            else if (FileUpdateStatus.ParamError == status)
            {
                LabelUpdateStatus.Content = "Parameter error";
                ProgressBarUpdate.Value = percent;
            }
            else if (FileUpdateStatus.Updating == status)
            {
                LabelUpdateStatus.Content = "Updating";
                ProgressBarUpdate.Value = percent;
            }
            else if (FileUpdateStatus.UpdateSuccess == status)
            {
                LabelUpdateStatus.Content = "Updating success";
                ProgressBarUpdate.Value = percent;
            }
            else if (FileUpdateStatus.Finish == status)
            {
                LabelUpdateStatus.Content = "Update finish";
                ProgressBarUpdate.Value = percent;
            }
            else if (FileUpdateStatus.Exit == status)
            {
                LabelUpdateStatus.Content = "Update exit";
                ProgressBarUpdate.Value = percent;
            }
        });
    }

    private async void CloseApp()
    {
        // The process always exits with code 0, whatever the install outcome.
        await Task.Run(() =>
        {
            try
            {
                Environment.Exit(0);
            }
            catch
            {
            }
            finally
            {
                Environment.Exit(0);
            }
        });
    }
}
