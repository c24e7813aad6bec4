/*
 * Dialog code that creates or edits one MQTT connection entry in mqttConfig.json. The constructor
 * loads the whole configuration first, then fills the form when a connection to edit is passed in.
 * On save, the form is read into a new settings object and validated. It is then checked for a
 * name clash with other stored entries, merged into the loaded list, and the whole list is written
 * back before the dialog closes with a true result. The edited connection's topic list is carried
 * over because the form has no field for topics.
 */
using System;
using System.CodeDom;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Controls;

namespace IxnoTec.Modal
{
    public partial class AddMqttConnectionModal
    {

        /// <summary>
        /// The path is relative, so the File calls resolve it against the process's current working
        /// directory.
        /// </summary>
        private const string mqttConfigFilePath = "mqttConfig.json";
        /// <summary>
        /// This holds the whole file as loaded in the constructor. LoadConfiguration leaves both
        /// this object and its Connections list non-null.
        /// </summary>
        private MqttConfigurationModel configuration;
        /// <summary>
        /// This is null when adding. When editing, its Name identifies the stored entry that gets
        /// replaced.
        /// </summary>
        private MqttConnectionSettings existingConnection;
        public MqttConnectionSettings ConnectionSettings { get; private set; }
        public AddMqttConnectionModal(MqttConnectionSettings connectionToEdit = null)
        {
            InitializeComponent();
            // The configuration is loaded before the fields are filled so that SaveButton_Click
            // always has a list to merge into.
            LoadConfiguration();

            // If we're editing an existing connection, populate the fields
            this.existingConnection = connectionToEdit;
            // Port is shown as text, so on save it goes back through int.Parse.
            if (this.existingConnection != null)
            {
                this.Title = "MQTT Connection";   // Change title to reflect edit mode
                ((TextBox)this.FindName("Name")).Text = existingConnection.Name;
                ((ComboBox)this.FindName("Protocol")).SelectedValue = existingConnection.Protocol;
                ((TextBox)this.FindName("Host")).Text = existingConnection.Host;
                ((TextBox)this.FindName("Port")).Text = existingConnection.Port.ToString();
                ((TextBox)this.FindName("ClientId")).Text = existingConnection.ClientId;
                ((TextBox)this.FindName("Username")).Text = existingConnection.Username;
                ((PasswordBox)this.FindName("Password")).Password = existingConnection.Password;
            }
        }

        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Take the Protocol ComboBox's selected item and get its content as a string value
                ComboBoxItem selectedProtocolItem = ((ComboBox)this.FindName("Protocol"))?.SelectedItem as ComboBoxItem;

                MqttConnectionSettings settings = new MqttConnectionSettings
                {
                    Name = ((TextBox)this.FindName("Name"))?.Text,

                    Protocol = selectedProtocolItem?.Content?.ToString() ?? "mqtt://",
                    Host = ((TextBox)this.FindName("Host"))?.Text,
                    Port = int.Parse(((TextBox)this.FindName("Port"))?.Text ?? "1881"),
                    ClientId = ((TextBox)this.FindName("ClientId"))?.Text,
                    Username = ((TextBox)this.FindName("Username"))?.Text,
                    Password = ((PasswordBox)this.FindName("Password"))?.Password,
                    Topics = this.existingConnection?.Topics ?? new List<MqttTopicSettings>()
                };

                // ValidateSettings shows its own warning and returns false, so the dialog stays
                // open for correction.
                if (ValidateSettings(settings))
                {
                    // The connection being edited is left out by its name, as the configuration was
                    // read from disk, so saving it under its unchanged name is not a duplicate.
                    var existingConn = configuration.Connections.FirstOrDefault(c =>
                        c.Name == settings.Name && c.Name != existingConnection?.Name);

                    // Confirming removes the other entry with the same name, so the saved list
                    // keeps one entry per name. For example, renaming "A" to "B" while "B" exists
                    // asks first and then drops the old "B".
                    if (existingConn != null)
                    {
                        var result = System.Windows.MessageBox.Show(
                            "A connection with this name already exists. Do you want to update it?",
                            "Duplicate Connection",
                            System.Windows.MessageBoxButton.YesNo,
                            System.Windows.MessageBoxImage.Question);

                        if (result != System.Windows.MessageBoxResult.Yes)
                            return;

                        configuration.Connections.Remove(existingConn);
                    }

                    // If it's new, add it.
                    // If it's existing, replace fields. For simplicity, remove old one and add new.
                    if (existingConnection != null)
                    {
                        // Removing by the original name means a rename replaces the entry instead
                        // of leaving the old name behind. Every entry with that name is removed.
                        configuration.Connections.RemoveAll(c => c.Name == existingConnection.Name);
                    }

                    // The entry is appended, so an edited connection moves to the end of the list.
                    configuration.Connections.Add(settings);
                    // SaveConfiguration throws on failure, which skips the DialogResult and Close
                    // below and leaves the dialog open with an error box.
                    SaveConfiguration();
                    DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                IxnoTec.Helpers.ViewHelper.ShowError(ex);
            }
        }


        /// <summary>
        /// Creates the folder of the fully resolved path if it is missing, then overwrites the file
        /// with the whole configuration as indented JSON.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                string directoryName = Path.GetDirectoryName(Path.GetFullPath(mqttConfigFilePath));
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                var json = JsonConvert.SerializeObject(configuration, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(mqttConfigFilePath, json);
            }
            catch (Exception ex)
            {
                // Only the message text is carried into the new exception, so the original type
                // and stack trace are lost. SaveButton_Click's catch shows the message.
                throw new Exception("Failed to save configuration file: " + ex.Message);
            }
        }



        /// <summary>
        /// The checks run in order and stop at the first failure, so at most one warning appears
        /// per save. Username and password may be empty.
        /// </summary>
        private bool ValidateSettings(MqttConnectionSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settings.Name))
            {
                System.Windows.MessageBox.Show("Please enter a connection name", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(settings.Host))
            {
                System.Windows.MessageBox.Show("Please enter a host address", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            // Only the TCP port range 1 to 65535 is accepted.
            if (settings.Port <= 0 || settings.Port > 65535)
            {
                System.Windows.MessageBox.Show("Please enter a valid port number", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(settings.ClientId))
            {
                System.Windows.MessageBox.Show("Please enter a client ID", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Falls back to an empty configuration when the file is missing or holds JSON null. A read
        /// or parse error shows an error box and also falls back, so the dialog still opens.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                if (File.Exists(mqttConfigFilePath))
                {
                    var json = File.ReadAllText(mqttConfigFilePath);
                    configuration = JsonConvert.DeserializeObject<MqttConfigurationModel>(json);
                }

                // Explicit null checks
                if (configuration == null)
                {
                    configuration = new MqttConfigurationModel();
                }

                // This covers a Connections value that is still null after deserializing.
                configuration.Connections ??= new List<MqttConnectionSettings>();
            }
            catch (Exception ex)
            {
                IxnoTec.Helpers.ViewHelper.ShowError(new Exception("Failed to load configuration: " + ex.Message));
                configuration = new MqttConfigurationModel()
                {
                    Connections = new List<MqttConnectionSettings>()
                };
            }
        }


        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            var comboBox = sender as ComboBox;
            if (comboBox?.SelectedItem  is ComboBoxItem selectedItem)
            {
                var portField = this.FindName("Port") as TextBox;
                if (portField != null)
                {
                    switch (selectedItem.Content.ToString())
                    {
                        case "mqtt://": 

                            break;
                        case "mqtts://": 

                            break;
                        case "ws://": 

                            break;
                        case "wss://":

                            break;                        
                    }
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
