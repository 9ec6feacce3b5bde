/*
 * Holds the configuration the UI binds to: categories, layout, layout options and styles, each
 * announced through PropertyChanged when replaced. The constructor that takes a string starts
 * Configurazione.DownloadJson. Its callback runs on a background thread, so ProcessConfigResult
 * moves the work onto the UI dispatcher before copying the configuration's parts into the bindable
 * properties. It then fetches each style image not yet in isolated storage. wc_DownloadCompleted
 * stores each one under the MD5 hash of its path, the same naming Categoria.Img reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.IO;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Net;

namespace dornedex.ViewModels
{
    [DataContract]
    //definisce ConfigViewModel, il Model che contiene la configurazione delle categorie, l'aspetto generale, gli stili
    public class ConfigViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These fields are public; assigning them directly skips the PropertyChanged notification
        /// that the matching properties raise.
        /// </summary>
        public ObservableCollection<Categoria> _categories;
        public string _layout;
        public LayoutOption _layoutoption;
        public ConfigurazioneStyles _styles;
        private Configurazione _config;

        [DataMember]
        public Configurazione Config
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Leaves every property null and starts no download.
        /// </summary>
        public ConfigViewModel()
        {
        }

        //costruttore di classe
        public ConfigViewModel(String unused)
        {
            // Set first, so bindings have an empty list to show until the download finishes; a
            // null result leaves this list in place.
            Categories = new ObservableCollection<Categoria>();

            //faccio un download in backgound e avvio il processo per sfruttarne il risultato
            Configurazione.DownloadJson(resultConfig => ProcessConfigResult(resultConfig));
        }

        //funzione chiamata da Configurazione.DownLoadJson, riceve il config e posiziona il risultato su questa istanza
        public void ProcessConfigResult(Configurazione config)
        {
            //occorre processare il risultato per problemi di sincronizzazione
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Config is stored even when null; in that case the other properties keep their
                // earlier values.
                this.Config = config;

                if (this.Config != null)
                {
                    this.Categories = this.Config.categories;

                    // A missing layout is stored as an empty string, so readers of Layout get a
                    // non-null value.
                    this.Layout = this.Config.layout;
                    //fix nel caso di layout null
                    if(this.Layout == null)
                        this.Layout = "";
                    this.LayoutOption = this.Config.layoutoption;
                    this.Styles = this.Config.styles;

                    // LoadConfig folds more than five lowpanel categories into five, the last
                    // being a "More" entry with an empty img; this gives that entry the style's
                    // more image. A list that arrived with exactly five categories also matches,
                    // so its fifth image is replaced too.
                    if (this.Styles != null && "lowpanel".Equals(this.Config.layout) && this.Config.categories.Count == 5)
                    {
                        this.Categories[4].img = this.Styles.style.moreimg;
                    }

                    if (this.Styles != null)
                    {
                        IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                        // Only images not yet cached are downloaded. The path is passed as user
                        // state so the shared handler knows which file each result belongs to.
                        foreach (string newImg in this.Styles.images)
                        {
                            try
                            {
                                //download dell'immagine in background, se non presente, custom background image
                                if (!isf.FileExists(MD5Core.GetHashString(newImg)))
                                {
                                    Uri remote = new Uri(App.baseURL + newImg, UriKind.Absolute);

                                    //scarico in modo asincrono l'immagine in background, salvandola poi in IsolatedStorage
                                    WebClient wc = new WebClient();
                                    wc.OpenReadCompleted += new OpenReadCompletedEventHandler(this.wc_DownloadCompleted);
                                    wc.OpenReadAsync(remote, newImg);
                                }
                            }
                            catch (IsolatedStorageException ex)
                            {
                                Debug.WriteLine(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // When the download brings no styles, a default style with no image list
                        // is used, so bindings on Styles have a value.
                        this.Styles = new ConfigurazioneStyles(new Stile(), null);
                    }
                }
            });
        }

        //metodo richiamando in modo asincrono per il download delle immagini di background
        void wc_DownloadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // UserState carries the relative path given to OpenReadAsync; several downloads can
            // run at once and share this handler.
            String filename = (String)e.UserState;

            if (e.Error == null)
            {
                try
                {
                    String hashFileName = MD5Core.GetHashString(filename);

                    //salvo in IsolatedStorage l'immagine dalla variabile temporanea su
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    // An existing file is kept, matching the check made before the download
                    // started.
                    if (!isf.FileExists(hashFileName))
                    {
                        IsolatedStorageFileStream inFile = isf.OpenFile(hashFileName, FileMode.Create);
                        byte[] imageBytes = new byte[e.Result.Length];
                        e.Result.Read(imageBytes, 0, (int)e.Result.Length);
                        inFile.Write(imageBytes, 0, imageBytes.Length);
                        inFile.Dispose();
                        inFile.Close();
                    }
                }
                catch (IsolatedStorageException ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        [DataMember]
        //definisce l'elenco categorie
        public ObservableCollection<Categoria> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                // Reference comparison: assigning the same collection raises nothing, and changes
                // inside it are reported by the collection itself.
                if (value != _categories)
                {
                    _categories = value;
                    NotifyPropertyChanged("Categories");
                }
            }
        }

        [DataMember]
        public string Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                if (value != _layout)
                {
                    _layout = value;
                    NotifyPropertyChanged("Layout");
                }
            }
        }

        [DataMember]
        //definisce le opzioni di layout
        public LayoutOption LayoutOption
        {
            get
            {
                return _layoutoption;
            }
            set
            {
                if (value != _layoutoption)
                {
                    _layoutoption = value;
                    NotifyPropertyChanged("LayoutOption");
                }
            }
        }

        [DataMember]
        //definisce Styles
        public ConfigurazioneStyles Styles
        {
            get
            {
                return _styles;
            }
            set
            {
                if (value != _styles)
                {
                    _styles = value;
                    NotifyPropertyChanged("Styles");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied once, so a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
