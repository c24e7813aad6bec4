/*
 * Dialog code for editing one subscribed topic of a connection. The constructor finds the matching
 * MqttTopicSettings in the connection's topic list and shows its topic text and QoS. On save, a
 * changed topic or QoS is applied by unsubscribing the old topic and subscribing the new one. The
 * settings object is changed in place only when the new subscribe succeeds, and nothing here
 * writes the configuration file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxnoTec.Services;
using IxnoTec.ViewModels;

namespace IxnoTec.Modal
{
    /// <summary>
    /// Interaction logic for ViewTopicModal.xaml
    /// </summary>
    public partial class ViewTopicModal : Window
    {
        private readonly MqttServices _mqttServices;
        private readonly MqttConnectionSettings _currentConnection;
        private readonly MqttTopicSettings _currentTopic;
        /// <summary>
        /// This keeps the topic and QoS as they were when the dialog opened, which are used both
        /// for change detection and for resubscribing.
        /// </summary>
        private readonly MqttTopicsViewModel.TopicDisplayItem _topicItem;

        public ViewTopicModal(MqttServices mqttServices, MqttConnectionSettings connection, MqttTopicsViewModel.TopicDisplayItem topicItem)
        {
            InitializeComponent();
            _mqttServices = mqttServices;
            _currentConnection = connection;
            _topicItem = topicItem;
            // Topics are matched by their text, and the first match is the one edited.
            _currentTopic = connection.Topics.Find(t => t.Topic == topicItem.Topic);

            // Load current values
            Topic.Text = _topicItem.Topic;            
            // The QoS value is used as the item index, while saving parses the item's text, so
            // item n is expected to read n for the two to agree.
            Qos.SelectedIndex = _topicItem.QoS;
        }

        private async void SaveButton_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                string newTopic = Topic.Text;
                var selectedItem = Qos.SelectedItem as ComboBoxItem;

                if (string.IsNullOrWhiteSpace(newTopic))
                {
                    MessageBox.Show("Please enter a topic name", "Validation Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (selectedItem == null)
                {
                    MessageBox.Show("Please select a QoS level", "Validation Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // For example, an item reading "2" gives QoS 2, and it counts as a change when it
                // differs from the opening value.
                int newQos = int.Parse(selectedItem.Content.ToString());

                // Update subscription if topic or QoS changed
                if (newTopic != _topicItem.Topic || newQos != _topicItem.QoS)
                {
                    // Unsubscribe from old topic and subscribe to the new one
                    await _mqttServices.UnsubscribeFromTopic(_topicItem.Topic);

                    // The unsubscribe result is ignored; only the new subscribe decides success.
                    if (await _mqttServices.SubscribeToTopic(newTopic, newQos))
                    {
                        // Update the current topic settings directly
                        _currentTopic.Topic = newTopic;
                        _currentTopic.QoS = newQos;

                        MessageBox.Show("Successfully updated topic!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        // A true result tells the caller that the topic settings changed.
                        DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        // The old topic is subscribed again, as the settings still list it.
                        await _mqttServices.SubscribeToTopic(_topicItem.Topic, _topicItem.QoS);
                        // The dialog stays open so the user can retry or cancel.
                        MessageBox.Show("Failed to update topic subscription. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // No changes, just close the modal
                    DialogResult = false;
                    // The result is false, the same as Cancel, because nothing was changed.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                IxnoTec.Helpers.ViewHelper.ShowError(ex);
            }
        }


        private void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

    }
}
