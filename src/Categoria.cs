/*
 * Describes one category of the configuration tree (sub-categories in child, entries in items) as
 * read from JSON, pairing each raw data member with a display property that the UI binds to. The
 * display properties have empty setters and compute their values on read. Title and description
 * can be hidden by layout options. The image is served from isolated storage under an MD5-derived
 * file name, or fetched from App.baseURL and cached by wc_DownloadCompleted. The size is scaled by
 * App.fontMultiplier. The background brush getter reads the category at the end of App.path, or
 * the global configuration when the path is empty, and advances the shared App.alternateRowColor
 * and App.alternateRowColorGrid state on each read, so stripes depend on the order in which rows
 * are evaluated.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;
using System.Net;
using System.IO.IsolatedStorage;
using System.IO;
using System.Diagnostics;
using System.Windows.Media;

namespace dornedex
{
    //definisce una categoria
    [DataContract]
    public class Categoria
    {
        //properties di un'istanza Categoria
        [DataMember]
        public string nome { get; set; }
        /// <summary>
        /// Display form of nome: an empty string when the layout option sets hideTitle to 1,
        /// otherwise nome unchanged (possibly null), including when layoutoption is absent.
        /// </summary>
        public string Nome {
        	get
        	{
                if (this.layoutoption != null && this.layoutoption.hideTitle == 1)
                    return "";
                else
                return nome;
        	}
    		// Empty setter: writes from bindings are ignored, and nome stays the only stored
    		// value.
    		set {}
        }
        [DataMember]
        public string img { get; set; }
        /// <summary>
        /// Resolves the category image on each read. If a file named by the MD5 hash of img is in
        /// isolated storage, it is loaded from there. Otherwise a BitmapImage pointing at
        /// App.baseURL + img is returned at once, while a separate download saves the bytes for
        /// later reads. A null or empty img gives null.
        /// </summary>
        public BitmapImage Img
        {
            get
            {
                if (img != null && !img.Equals(""))
                {
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    BitmapImage bitmap;

                    // The cache key is the hash of the relative path, so a given path always maps
                    // to the same file name that wc_DownloadCompleted writes.
                    if (isf.FileExists(MD5Core.GetHashString(img)))
                    {
                        bitmap = new BitmapImage();
                        //leggo dall'IS l'immagine richiesta, se già scaricata
                        try
                        {
                            // The file is read fully into memory and closed before SetSource, so
                            // the bitmap does not hold the isolated storage handle.
                            IsolatedStorageFileStream inFile = isf.OpenFile(MD5Core.GetHashString(img), FileMode.Open);

                            byte[] imageBytes = new byte[inFile.Length];
                            inFile.Read(imageBytes, 0, imageBytes.Length);
                            inFile.Dispose();
                            MemoryStream ms = new MemoryStream(imageBytes);

                            bitmap.SetSource(ms);
                        }
                        catch (IsolatedStorageException ex)
                        {
                            // A read failure still returns the BitmapImage, but with no source
                            // set, so nothing is shown instead of an exception reaching the
                            // binding.
                            Debug.WriteLine(ex.Message);
                        }
                        return bitmap;
                    }
                    else
                    {
                        //download dell'immagine in background, se non presente, custom background image
                        Uri remote = new Uri(App.baseURL + this.img, UriKind.Absolute);
                        // The bitmap loads straight from the URL, so the first display does not
                        // wait for the cache write started below.
                        bitmap = new BitmapImage(remote);

                        //scarico in modo asincrono l'immagine in background, salvandola poi in IsolatedStorage
                        WebClient wc = new WebClient();
                        // Every read that finds no cached file starts its own download; the
                        // handler skips the write when an earlier download has already stored the
                        // file.
                        wc.OpenReadCompleted += new OpenReadCompletedEventHandler(this.wc_DownloadCompleted);
                        wc.OpenReadAsync(remote);
                        return bitmap;
                    }
                }
                else
                    return null;
                
            }
            set
            {
            }
        }
        [DataMember]
        public int imgsize { get; set; }
        /// <summary>
        /// A nonzero imgsize up to 60 is scaled by App.fontMultiplier; 0 (unset) or anything above
        /// 60 falls back to 60. With a multiplier of 1.5, imgsize 40 gives 60 and imgsize 80 gives
        /// 90.
        /// </summary>
        public double Imgsize {
            get {
                if (this.imgsize != 0 && this.imgsize <= 60)
                {
                    return this.imgsize*App.fontMultiplier;
                }
                else
                return 60*App.fontMultiplier; 
            }
            set {}
        }
        [DataMember]
        public string descrizione { get; set; }
        /// <summary>
        /// Same rule as Nome: hideDescription equal to 1 blanks the text.
        /// </summary>
        public string Descrizione {
            get
            {
                if (this.layoutoption != null && this.layoutoption.hideDescription == 1)
                return "";
                else
                return descrizione;
            }
            set { }
        }

        [DataMember]
        public string layout { get; set; }
        /// <summary>
        /// Options read here and by the brush getter: hideTitle, hideDescription, and the bgcolor,
        /// bgalpha and bgscheme used when this category is the one being browsed.
        /// </summary>
        [DataMember]
        public LayoutOption layoutoption { get; set; }

        /// <summary>
        /// Background brush for this row, taken from the options of the category being browsed (the
        /// last entry of App.path), not from this category's own options. It is not a pure getter:
        /// the alternating cases flip App.alternateRowColor, so each evaluation moves the stripe
        /// pattern forward.
        /// </summary>
        public Brush LayoutOption {
            get {
                //controllo il tipo alterna colori e lo eseguo eventualmente restituendo un Brush, oppure semplicemente restituendo il colore settato dalla configurazione generale
                if (App.path.Count > 0)
                {
                    Categoria cat = App.path[App.path.Count-1];
                    if (cat.layoutoption != null && cat.layoutoption.bgcolor != null)
                    {
                        Brush b = App.GetBrushFromHexString(cat.layoutoption.bgcolor);
                        // A new brush is built on each call, so setting its opacity does not touch
                        // other rows.
                        b.Opacity = cat.layoutoption.bgalpha;//opacità dello sfondo
                        if (cat.layoutoption.bgscheme != null)
                        {
                            // Scheme "full" colours every row; a scheme other than "full" or
                            // "alternate" returns null, meaning no background.
                            if (cat.layoutoption.bgscheme.Equals("full"))
                            return b;
                            else if (cat.layoutoption.bgscheme.Equals("alternate"))
                            {
                                // In a list every item is a row, so the flag flips once per read
                                // and the rows alternate between coloured and blank.
                                if ((cat.layout == null) || (cat.layout.Equals("list")))
                                {
                                    App.alternateRowColor = !App.alternateRowColor;
                                }
                                else if (cat.layout.Equals("grid") ||
                                    cat.layout.Equals("grid3") ||
                                    cat.layout.Equals("grid4"))
                                {
                                    // In grids the counter counts items in the current row; when
                                    // it reaches the column count (2, 3 or 4) the flag flips and
                                    // the count restarts. With grid3, counter 0 and flag false:
                                    // reads 1 to 3 return null and leave the counter at 3, then
                                    // read 4 flips the flag to coloured, resets the counter and
                                    // increments it to 1, so rows of three alternate.
                                    if (cat.layout.Equals("grid"))
                                    {
                                        if (App.alternateRowColorGrid == 2)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    else if (cat.layout.Equals("grid3"))
                                    {
                                        if (App.alternateRowColorGrid == 3)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    else if (cat.layout.Equals("grid4"))
                                    {
                                        if (App.alternateRowColorGrid == 4)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    // Incremented after the check, so the item that triggers the
                                    // flip counts as the first of the new row.
                                    App.alternateRowColorGrid++;
                                }
                                else
                                return b;
                                // Any other layout has already returned the brush above, so only
                                // list and grid layouts reach this choice.
                                if (App.alternateRowColor)
                                {
                                    return b;
                                }
                                else
                                return null;
                            }
                            else
                            return null;
                        }
                        else
                        {
                            // With no scheme set, lists still alternate, while other layouts get
                            // the solid colour.
                            if ((cat.layout == null) || (cat.layout.Equals("list")))
                            {
                                App.alternateRowColor = !App.alternateRowColor;
                                if (App.alternateRowColor)
                                {
                                    return b;
                                }
                                else
                                return null;
                            }
                            else
                            return b;
                        }
                    }
                    else
                    return null;
                }
                else
                {
                    // No category is open, so the top-level layout and options from the
                    // configuration view model are used, under the same rules as above.
                    if (App.configViewModel.LayoutOption != null && App.configViewModel.LayoutOption.bgcolor != null)
                    {
                        Brush b = App.GetBrushFromHexString(App.configViewModel.LayoutOption.bgcolor);
                        b.Opacity = App.configViewModel.LayoutOption.bgalpha;//opacità dello sfondo

                        if (App.configViewModel.LayoutOption.bgscheme != null)
                        {
                            if (App.configViewModel.LayoutOption.bgscheme.Equals("full"))
                            return b;
                            else if (App.configViewModel.LayoutOption.bgscheme.Equals("alternate"))
                            {
                                if ((App.configViewModel.Layout == null) || (App.configViewModel.Layout.Equals("list")))
                                {
                                    App.alternateRowColor = !App.alternateRowColor;
                                }
                                else if (App.configViewModel.Layout.Equals("grid") ||
                                        App.configViewModel.Layout.Equals("grid3") ||
                                        App.configViewModel.Layout.Equals("grid4"))
                                {
                                    if (App.configViewModel.Layout.Equals("grid"))
                                    {
                                        if (App.alternateRowColorGrid == 2)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    else if (App.configViewModel.Layout.Equals("grid3"))
                                    {
                                        if (App.alternateRowColorGrid == 3)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    else if (App.configViewModel.Layout.Equals("grid4"))
                                    {
                                        if (App.alternateRowColorGrid == 4)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    App.alternateRowColorGrid++;
                                }
                                else
                                return b;
                                if (App.alternateRowColor)
                                {
                                    return b;
                                }
                                else
                                return null;
                            }
                            else
                            return null;
                        }
                        else
                        {
                            if ((App.configViewModel.Layout == null) || (App.configViewModel.Layout.Equals("list")))
                            {
                                App.alternateRowColor = !App.alternateRowColor;
                                if (App.alternateRowColor)
                                {
                                    return b;
                                }
                                else
                                return null;
                            }
                            else
                                return b;
                        }
                    }
                    else
                    return null;
                }
            }
            set
            {
            }
        }

        [DataMember]
        public PageOption pageoption { get; set; }
        [DataMember]
        public Opzione option { get; set; }
        /// <summary>
        /// Sub-categories; Configurazione.LoadConfig fills this for the "More" entry it builds from
        /// the categories beyond the fourth.
        /// </summary>
        [DataMember]
        public Categoria[] child { get; set; }
        [DataMember]
        public System.Collections.ObjectModel.ObservableCollection<XMLItem> items { get; set; }

        //costruttore di classe vuoto
        public Categoria() { }

        //metodo richiamando in modo asincrono nel caso in cui si scarichi l'immagine della categoria in background
        void wc_DownloadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // A failed download saves nothing, so the next Img read finds no cached file and
            // starts a new download.
            if (e.Error == null)
            {
                // The file name comes from img as it is when the download completes, and it must
                // hash to the name the Img getter looks up.
                string filename = img;
                try
                {
                    String hashFileName = MD5Core.GetHashString(filename);

                    //salvo in IsolatedStorage l'immagine dalla variabile temporanea su
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    // Another download of the same image may have finished first; an existing file
                    // is kept rather than overwritten.
                    if (!isf.FileExists(hashFileName))
                    {
                        IsolatedStorageFileStream inFile = isf.OpenFile(hashFileName, FileMode.Create);
                        // The whole response is buffered and then written in one call.
                        byte[] imageBytes = new byte[e.Result.Length];
                        e.Result.Read(imageBytes, 0, (int)e.Result.Length);
                        inFile.Write(imageBytes, 0, imageBytes.Length);
                        inFile.Dispose();
                        inFile.Close();
                    }
                }
                catch (IsolatedStorageException ex)
                {
                    // Only isolated storage errors are caught here.
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        //costruttore che riceve nome, img e descrizione
        public Categoria(string nome, string img, string descrizione, Opzione option, Categoria[] child)
        {
			// option and child are assigned only when given. layout, layoutoption, pageoption and
			// items stay null, so the display getters fall back to their defaults.
			this.nome = nome;
			this.img = img;
			this.descrizione = descrizione;
			
            if (option != null)
                this.option = option;
            if (child != null)
                this.child = child;
        }
    }
}
