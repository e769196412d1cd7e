/*
 * Shows the running assembly's version and, on request, checks an XML feed whose URL comes from
 * application settings for a newer release. Page_Loaded fills the version label, and the
 * check-update button runs checkUpdate, which reads the feed, keeps the text of the version
 * element under a RestaurantPOS root, and compares it with the executing assembly's version. The
 * outcome is shown by navigating to a MessagePage with a failure message, a download prompt or an
 * up-to-date notice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RestaurantPOS.Resources;
using System.Xml;

namespace RestaurantPOS.UpdateApp
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is the version of the assembly running this page; any exception while
                // reading it makes the label show the not-installed string instead.
                txtVersion.Text = Strings.StrVersion + ": " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                txtVersion.Text = Strings.StrNotInstalled;
            }
        }

        private void btnChkUpdate_Click(object sender, RoutedEventArgs e)
        {
            checkUpdate();
        }

        private void checkUpdate()
        {
            System.Version new_version = null;
            Mouse.OverrideCursor = Cursors.Wait;

            // The URL of the XML file.
            string xmlURL = Properties.Settings.Default.UpdateXmlUrl;
            XmlTextReader reader = null;
            
            try
            {
                // Open the XML file.
                reader = new XmlTextReader(xmlURL);
                // With Ignore, a feed that carries a DOCTYPE declaration is read without the
                // reader throwing on it.
                reader.DtdProcessing = DtdProcessing.Ignore;

                // Move to the root element.
                reader.MoveToContent();

                // Check if this is the root element.
                string elementName = "";
                // If the root is missing or has another name, the loop is skipped and new_version
                // stays null; Version.CompareTo(null) returns a positive value, so the page then
                // reports the software as up to date.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "RestaurantPOS"))
                {
                    while (reader.Read())
                    {
                        // Check if this is an element.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Store the element's name.
                            elementName = reader.Name;
                        }
                        else
                        {
                            // Text is matched against the most recent element start, so every text
                            // node after a version element replaces new_version and the last one
                            // wins. A value Version cannot parse, such as "v2", throws and ends in
                            // the catch.
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                            {
                                // Check the value of the element.
                                switch (elementName)
                                {
                                    case "version":
                                        new_version = new System.Version(reader.Value);
                                        break;
                                }
                            }
                        }
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // The feed could not be read: say so, and not that the software is up to date
                NavigationService?.Navigate(new MessagePage(Strings.StrFailed + ": " + ex.Message, Strings.BtnOk));
                if (reader != null)
                {
                    reader.Close();
                    Mouse.OverrideCursor = null;
                }
                return;
                
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    Mouse.OverrideCursor = null;
                }

            }


            //compair version
            if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.CompareTo(new_version) < 0)
            {
                string message = Strings.StrVersion + " " + new_version.Major.ToString() + "."
                                        + new_version.Minor.ToString() + "."
                                        + new_version.Build.ToString() + "."
                                        + new_version.Revision.ToString() + " "
                                        + Strings.StrofRestaurantPosIsNowAvailable + ".\n"
                                        + Strings.StrWouldYouLikeToDownloadTheNewVersion;
                // When the page is not hosted by a navigation container, NavigationService is null
                // and no message is shown.
                NavigationService?.Navigate(new MessagePage(message, "YesNo"));
            }
            else
            {
                NavigationService?.Navigate(new MessagePage(Strings.StrYourSoftwareIsUpToDate + ".", Strings.BtnOk));
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the page is not inside a window, so nothing is closed.
            Window.GetWindow(this)?.Close();
        }
    }
}
