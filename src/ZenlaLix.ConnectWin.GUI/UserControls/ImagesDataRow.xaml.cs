/*
 * Shows one test as a row of site, location, description, asset and pass/fail labels, with a photo
 * slot where the user can attach, view or remove an image stored on the Test object. The
 * constructor fills the labels and calls SetImage to show any image the test already carries.
 * Attaching reads a chosen file into Test.Image, deleting sets it to null, and clicking the photo
 * opens it in a separate window. Attaching and deleting also swap which of the attach button,
 * photo and delete button is visible.
 */
using ZenlaLix.ConnectWin.GUI.Helpers;
using ZenlaLix.Dal;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenlaLix.ConnectWin.GUI.UserControls
{
    public partial class ImagesDataRow : UserControl
    {
        public ImagesDataRow(string siteName, string locName, string description, string assetId, Test test)
        {
            InitializeComponent();
            AttachImageButton.Source = BitmapHelper.GetLocalImage("Resources/Buttons/attach_image.png");
            DeleteButton.Source = BitmapHelper.GetLocalImage("/Resources/Buttons/trash.png");

            Site = siteName;
            Description = description;
            Location = locName;
            AssetId = assetId;
            Test = test;
            SetImage();

            // The overall result code maps to Result: "F" gives false (Fail), "P" gives true
            // (Pass), and any other value, including null, gives null, which is shown as No
            // Result.
            if (test.GetOverallResult() == "F")
            {
                Result = false;
            }
            else if (test.GetOverallResult() == "P")
            {
                Result = true;
            }
            else
            {
                Result = null;
            }
        }

        /// <summary>
        /// Attaching or deleting an image writes straight to Test.Image, so the change is seen by
        /// any other code holding the same Test object.
        /// </summary>
        public Test Test { get; set; }

        /// <summary>
        /// Acts only when the test already has image data. It decodes the data with
        /// ImageSourceConverter and shows the photo and delete button in place of the attach
        /// button. With no image it changes nothing and leaves the visibility as it was.
        /// </summary>
        public void SetImage()
        {
            if (Test.Image != null)
            {
                TestPhoto.Source = new ImageSourceConverter().ConvertFrom(Test.Image) as ImageSource;
                AttachImageButton.Visibility = Visibility.Hidden;
                TestPhoto.Visibility = Visibility.Visible;
                DeleteButton.Visibility = Visibility.Visible;
            }
        }

        public string Description
        {
            get { return DescriptionValue.Content.ToString(); }
            set { DescriptionValue.Content = value; }
        }
        public string Site
        {
            get { return SiteValue.Content.ToString(); }
            set { SiteValue.Content = value; }
        }
        public string Location
        {
            get { return LocationValue.Content.ToString(); }
            set { LocationValue.Content = value; }
        }
        public string AssetId
        {
            get { return AssetIdValue.Content.ToString(); }
            set { AssetIdValue.Content = value; }
        }
        /// <summary>
        /// Kept only as the label text. The setter writes "Pass", "Fail" or "No Result" and colours
        /// the indicator with the PassGreenBrush, FailRedBrush or NoResultBrush application
        /// resource. The getter maps that text back, so any other text reads as null.
        /// </summary>
        public bool? Result
        {
            get { if (ResultValue.Content.ToString() == "Pass") { return true; } else if (ResultValue.Content.ToString() == "Fail") { return false; } return null; }
            set { if (value == true) { ResultValue.Content = "Pass"; ResultIndicator.Fill = Application.Current.Resources["PassGreenBrush"] as Brush; } else if (value == false) { ResultValue.Content = "Fail"; ResultIndicator.Fill = Application.Current.Resources["FailRedBrush"] as Brush; } else { ResultValue.Content = "No Result"; ResultIndicator.Fill = Application.Current.Resources["NoResultBrush"] as Brush; } }
        }


        /// <summary>
        /// The hover handlers for the three images all delegate to HoverHelper, passing the image
        /// under the pointer.
        /// </summary>
        private void AttachImage_MouseEnter(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseEnter(AttachImageButton);
        }

        private void AttachImage_MouseLeave(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseLeave(AttachImageButton);
        }

        private void DeleteButton_MouseEnter(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseEnter(DeleteButton);
        }

        private void DeleteButton_MouseLeave(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseLeave(DeleteButton);
        }

        private void TestPhoto_MouseEnter(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseEnter(TestPhoto);
        }

        private void TestPhoto_MouseLeave(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseLeave(TestPhoto);
        }

        #region AttachImageButton

        /// <summary>
        /// Lets the user pick a JPEG or PNG and rejects any file over 512000 bytes (500 × 1024, the
        /// 500KB in the message) before reading it. It then loads both the on-screen preview and
        /// the bytes kept on the test.
        /// </summary>
        private void AttachImage_ButtonDown()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Images|*.jpg;*.jpeg;*.png";

            if (dialog.ShowDialog() == true)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(dialog.FileName);
                if (fileInfo.Length > 512000)
                {
                    MessageBox.Show("File cannot be over 500KB. Please make it smaller or compress it.", "File Warning");
                    return;
                }

                // The wait cursor is set application-wide and cleared in finally, so it is
                // restored whether loading succeeds or throws.
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    TestPhoto.Source = BitmapHelper.GetLocalImage(dialog.FileName, false);
                    Test.Image = Connect.Core.Windows.Helpers.StreamHelper.ReadSource(dialog.FileName);
                    // The controls swap only after both the preview and Test.Image are set. Only a
                    // NullReferenceException is caught and reported; any other exception
                    // propagates after the cursor is reset.
                    AttachImageButton.Visibility = Visibility.Hidden;
                    TestPhoto.Visibility = Visibility.Visible;
                    DeleteButton.Visibility = Visibility.Visible;
                }
                catch (NullReferenceException)
                {
                    MessageBox.Show("There was an error loading this file.", "File Error");
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Touch and stylus presses are marked handled and do nothing else, so the attach dialog
        /// opens only from the MouseDown handler.
        /// </summary>
        private void AttachImage_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        private void AttachImage_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void AttachImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AttachImage_ButtonDown();
            e.Handled = true;
        }

        #endregion

        #region TestPhoto

        /// <summary>
        /// Opens the stored image in a new, non-modal window and hides the page switcher; nothing
        /// in this control shows the switcher again.
        /// </summary>
        private void TestPhoto_ButtonDown()
        {
            var imageWindow = new ImageWindow(Test.Image);
            imageWindow.Show();
            Program.PageSwitcher.Hide();
        }

        private void TestPhoto_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TestPhoto_ButtonDown();
            e.Handled = true;
        }

        private void TestPhoto_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void TestPhoto_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region DeleteButton

        /// <summary>
        /// Removes the image by setting Test.Image to null and bringing back the attach button. The
        /// wait and arrow cursors bracket work that runs synchronously on the UI thread.
        /// </summary>
        private void DeleteButton_Down()
        {
            this.Cursor = Cursors.Wait;

            Test.Image = null;
            AttachImageButton.Visibility = Visibility.Visible;
            TestPhoto.Visibility = Visibility.Hidden;
            DeleteButton.Visibility = Visibility.Hidden;

            this.Cursor = Cursors.Arrow;
        }

        private void DeleteButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DeleteButton_Down();
            e.Handled = true;
        }

        private void DeleteButton_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        private void DeleteButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        #endregion
    }
}
