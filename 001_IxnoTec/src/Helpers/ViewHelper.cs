/*
 * Shows modal error boxes in three forms: a fixed text, a given message, or an exception's
 * message. Any exception thrown while a box is being shown is logged and not rethrown. Callers
 * already inside a catch block can therefore report an error without a second exception escaping.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MahApps.Metro.Controls;

namespace IxnoTec.Helpers
{
    public class ViewHelper
    {
        public static void ShowError()
        {
            try
            {
                System.Windows.MessageBox.Show("Error occured", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }catch(Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        public static void ShowError(string message)
        {
            try
            {
                System.Windows.MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        public static void ShowError(Exception exception)
        {
            try
            {
                var message = exception.Message;
                // Only one level of inner exception is added. For example, "Save failed" with the
                // inner "Disk full" shows "Save failed Disk full".
                if (exception.InnerException != null)
                {
                    message += (" " + exception.InnerException.Message);
                }

                // Logging happens first because MessageBox.Show blocks until the user closes the
                // box.
                LogHelper.LogError(exception);
                System.Windows.MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
               LogHelper.LogError(ex);
            }
        }
    }
}
