namespace IxnoTec.CustomMessageBox
{
    public class CustomMaterialMessageBox : MessageBoxWindow
    {
        /// <summary>
        /// Called to open the MessageBox window
        /// </summary>
        public void Show()
        {
            ShowDialog();
        }
    }
}
