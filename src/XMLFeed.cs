/*
 * Feed and item data contracts are filled from JSON, and feeds are fetched with a cache in
 * isolated storage. DownloadFeed first reads any cached text for the feed URL and hashes it. It
 * then posts the feed's URL or pid and that hash to one endpoint. The reply, or the cached text
 * when the reply is empty or the request fails, is parsed. The result goes either to callback as
 * an XMLFeed or into the given category, followed by childCallback. XMLItem adds image properties
 * that decode cached bytes or start a download that fills the cache, and a background brush whose
 * result depends on shared App counters that each read advances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Json;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace dornedex
{
    //data model for XML
    [DataContract]
    public class XMLFeed
    {
        [DataMember]
        public Infos infos { get; set; }
        [DataMember]
        public ObservableCollection<XMLItem> items { get; set; }
        public XMLFeed() { }

        public XMLFeed(Infos infos, ObservableCollection<XMLItem> items)
        {
            this.infos = infos;
            this.items = items;
        }

        /// <summary>
        /// The whole JSON text is deserialized as one XMLFeed through JSONHelper, so its shape must
        /// match the infos and items members.
        /// </summary>
        public static XMLFeed LoadFeed(string json)
        {
            return JSONHelper.Deserialize<XMLFeed>(json);
        }

        /// <summary>
        /// Fills the given category in place and returns nothing; the caller learns of the result
        /// only through the category itself.
        /// </summary>
        public static void LoadChild(string json, Categoria selCategory)
        {
            JsonValue parsed = JsonValue.Parse(json);

            List<Categoria> categorias =  new List<Categoria>();

            // Each element of the "items" array is turned back into text and deserialized on its
            // own as a Categoria.
            foreach (JsonValue cat in parsed["items"])
            {
                categorias.Add(JSONHelper.Deserialize<Categoria>(cat.ToString()));
            }

            // The same JSON is parsed twice: once into child categories and once as a whole feed
            // whose items become the category's items.
            selCategory.child = categorias.ToArray();
            selCategory.items = LoadFeed(json).items;
        }

        /// <summary>
        /// Which callback runs depends on selCategory. With a category, results are written into it
        /// and childCallback is called. Without one, the parsed feed, or null, is passed to
        /// callback.
        /// </summary>
        public static void DownloadFeed(Action<XMLFeed> callback, Action childCallback, string xmlUrl, int pid, Categoria selCategory)
        {
            IsolatedStorageFile isf;
            // Stays empty unless a cached copy is read below, and the empty value is then what is
            // posted as md5.
            string md5 = "";
            string feed = "";
            isf = IsolatedStorageFile.GetUserStoreForApplication();

            // The cache file is named by the MD5 hash string of xmlUrl, so each feed URL has its
            // own file at the store root.
            if (isf.FileExists(MD5Core.GetHashString(xmlUrl)))
            {
                try
                {
                    // The cache is read synchronously before the request starts. The handlers
                    // below reuse this text in feed instead of reading the file again.
                    StreamReader streamReader = new StreamReader(isf.OpenFile(MD5Core.GetHashString(xmlUrl), System.IO.FileMode.Open, FileAccess.Read));
                    feed = streamReader.ReadToEnd();
                    streamReader.Close();
                    // The lowercase hash of the cached text is posted, which lets the reply be
                    // empty when it is used as shown below.
                    md5 = MD5Core.GetHashString(feed).ToLower();
                }
                catch (IsolatedStorageException e)
                {
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
            }

            HttpWebRequest webRequest;
            // Every feed is fetched from the single App.getFeedURL endpoint; the feed itself is
            // named in the form body, not in the request URL.
            webRequest = (HttpWebRequest)WebRequest.Create(App.getFeedURL);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            // Two asynchronous steps follow: the body is written once the request stream is
            // available, and then the reply is read in a nested callback on a non-UI thread.
            webRequest.BeginGetRequestStream((ar) =>
            {
                Stream postStream;
                string postData;

                postStream = webRequest.EndGetRequestStream(ar);
                // A pid of zero selects the feed by its URL and also sends the default thumbnail.
                // Any other pid selects it by pid, with no url or thumb fields.
                if (pid == 0)
                {
                    // A relative feed path is made absolute by prefixing App.baseURL; for example
                    // "news.json" becomes App.baseURL + "news.json". Anything starting with
                    // "http", including "https", is kept as is.
                    string absXML = xmlUrl;
                    if (!absXML.StartsWith("http"))
                        absXML = App.baseURL + absXML;

                    // The coordinate values are appended without URL encoding, unlike url, md5 and
                    // thumb.
                    postData = "url=" + HttpUtility.UrlEncode(absXML) + "&md5=" + HttpUtility.UrlEncode(md5) + "&thumb=" + 
                        HttpUtility.UrlEncode(App.configViewModel.Styles.style.defaultimg) + "&id=" + App.appID + "&latitude=" + App.latitude + "&longitude=" + App.longitude;
                }
                else
                {
                    postData = "pid=" + pid + "&id=" + App.appID + "&md5=" + HttpUtility.UrlEncode(md5) + "&latitude=" + App.latitude + "&longitude=" + App.longitude;
                }

                // The form body is sent as UTF-8 bytes, and closing the stream completes the
                // request body before the response is requested.
                byte[] postBuffer = Encoding.UTF8.GetBytes(postData);
                postStream.Write(postBuffer, 0, postBuffer.Length);
                postStream.Close();

                webRequest.BeginGetResponse((ar2) =>
                {
                    try
                    {
                        // A network or HTTP error status makes EndGetResponse throw, which sends
                        // control to the cache fallback in the catch block.
                        HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(ar2);
                        Stream output = response.GetResponseStream();
                        StreamReader reader = new StreamReader(output);
                        string txtresult = reader.ReadToEnd();
                        output.Close();
                        reader.Close();
                        response.Close();

                        // Remains null on the category path, because there the results are stored
                        // in selCategory instead.
                        XMLFeed resultFeed = null;

                        // An empty reply while a cache file exists means the cached text read
                        // earlier is parsed instead of the reply.
                        if (isf.FileExists(MD5Core.GetHashString(xmlUrl)) && txtresult.Equals(""))
                        {
                            if (selCategory != null)
                                LoadChild(feed, selCategory);
                            else
                                resultFeed = XMLFeed.LoadFeed(feed);
                        }
                        else if (!txtresult.Equals(""))
                        {
                            // The reply is parsed before it is cached, so a reply that does not
                            // parse never replaces a good cached copy.
                            if (selCategory != null)
                                LoadChild(txtresult, selCategory);
                            else
                                resultFeed = XMLFeed.LoadFeed(txtresult);

                            try
                            {
                                // FileMode.Create truncates, so the newest reply always replaces
                                // the cached copy; a write failure is only logged.
                                StreamWriter streamWriter = new StreamWriter(isf.OpenFile(MD5Core.GetHashString(xmlUrl), System.IO.FileMode.Create, FileAccess.Write));
                                streamWriter.Write(txtresult);
                                streamWriter.Close();
                            }
                            catch (IsolatedStorageException e)
                            {
                                System.Diagnostics.Debug.WriteLine(e.Message);
                            }
                        }
                        else
                        {
                            // Empty reply and no cache file: the parsers throw on an empty string,
                            // and the catch below reports that no feed came.
                            if (selCategory != null)
                                LoadChild("", selCategory);
                            else
                                resultFeed = XMLFeed.LoadFeed("");
                        }

                        // The callback is chosen by the same selCategory test as the parser, so a
                        // category request never receives an XMLFeed.
                        if (selCategory != null)
                            childCallback();
                        else
                            callback(resultFeed);
                    }
                    catch (Exception e)
                    {

                        // On a network failure, or a reply that does not parse, the cached copy is
                        // used if one exists; with no cache the caller is still called back, with
                        // no feed.
                        if (isf.FileExists(MD5Core.GetHashString(xmlUrl)))
                        {
                            // The fallback parses the text cached before the request, not anything
                            // from this failed exchange.
                            XMLFeed resultFeed = null;
                            if (selCategory != null)
                                LoadChild(feed, selCategory);
                            else
                                resultFeed = XMLFeed.LoadFeed(feed);
                            if (selCategory != null)
                                childCallback();
                            else
                                callback(resultFeed);
                        }
                        else if (selCategory != null)
                            childCallback();
                        else
                            callback(null);
                        // The exception is logged only after the caller has been called back.
                        System.Diagnostics.Debug.WriteLine(e.Message);
                    }
                }, webRequest);
            }, webRequest);
        }
    }

    //model for each item in the XML
    [DataContract]
    public class XMLItem
    {
        [DataMember]
        public string title { get; set; }
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public string data { get; set; }
        [DataMember]
        public string thumb { get; set; }

        /// <summary>
        /// Builds the thumbnail from thumb, resolved to an absolute URL the same way as feed URLs.
        /// A file named by the URL's MD5 hash is decoded from storage when present. Otherwise a
        /// BitmapImage that loads the URI itself is returned, while a separate WebClient download
        /// only fills the cache for later reads.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Thumb
        {
            get
            {
                // A null or empty thumb yields no image.
                if (!String.IsNullOrEmpty(thumb))
                {
                    string absImg;
                    if (thumb.StartsWith("http"))
                        absImg = thumb;
                    else
                        absImg = App.baseURL + thumb;

                    IsolatedStorageFile isf;
                    isf = IsolatedStorageFile.GetUserStoreForApplication();
                    // Thumbnails share the store root with feed caches, both named by the same
                    // hash function of their URL.
                    if (isf.FileExists(MD5Core.GetHashString(absImg)))
                    {
                        System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                        // If reading or decoding fails, the error is only logged and the empty
                        // BitmapImage is still returned.
                        try
                        {
                            IsolatedStorageFileStream imageFile = isf.OpenFile(MD5Core.GetHashString(absImg), System.IO.FileMode.Open);
                            // The whole file is copied into memory and the file is closed before
                            // decoding, so the bitmap does not keep the isolated-storage file
                            // open.
                            byte[] imageBytes = new byte[imageFile.Length];
                            imageFile.Read(imageBytes, 0, imageBytes.Length);
                            imageFile.Dispose();

                            var memoryStream = new MemoryStream(imageBytes);
                            bmp.SetSource(memoryStream);
                        }
                        catch (IsolatedStorageException e)
                        {
                            System.Diagnostics.Debug.WriteLine(e.Message);
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debug.WriteLine(e.Message);
                        }

                        return bmp;
                    }
                    else
                    {
                        Uri uri = new Uri(absImg, UriKind.Absolute);
                        System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage(uri);

                        WebClient wc = new WebClient();
                        wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_DownloadCompleted);
                        // The absolute URL travels as UserState so the completion handler can
                        // derive the same cache file name.
                        wc.OpenReadAsync(uri, absImg);

                        return bmp;
                    }
                }

                return null;

            }
            // Assigned values are ignored; the image is always computed from thumb.
            set { }
        }
        [DataMember]
        public string link { get; set; }
        [DataMember]
        public string content { get; set; }

        /// <summary>
        /// Content images are cached in this subfolder, apart from thumbnails and feed files at the
        /// store root.
        /// </summary>
        private string cachedImagesDirectory = "CachedImages";

        /// <summary>
        /// Treats content as an image URL and follows the same cache-or-download steps as Thumb,
        /// but stores files under cachedImagesDirectory.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ContentImage
        {
            get
            {
                if (!String.IsNullOrEmpty(content))
                {
                    string absImg;
                    if (content.StartsWith("http"))
                        absImg = content;
                    else
                        absImg = App.baseURL + content;

                    IsolatedStorageFile isf;
                    isf = IsolatedStorageFile.GetUserStoreForApplication();

                    try
                    {
                        // The folder is created on first use. A failure here is ignored; the file
                        // check below then fails and the image is downloaded instead.
                        if (!isf.DirectoryExists(cachedImagesDirectory))
                            isf.CreateDirectory(cachedImagesDirectory);
                    }
                    catch (IsolatedStorageException e)
                    {

                    }

                    // Cache paths join the folder and the hash with a backslash; the completion
                    // handler must build the identical path.
                    if (isf.FileExists(cachedImagesDirectory+"\\"+MD5Core.GetHashString(absImg)))
                    {
                        System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                        try
                        {
                            IsolatedStorageFileStream imageFile = isf.OpenFile(cachedImagesDirectory+"\\"+MD5Core.GetHashString(absImg), System.IO.FileMode.Open);
                            byte[] imageBytes = new byte[imageFile.Length];
                            imageFile.Read(imageBytes, 0, imageBytes.Length);
                            imageFile.Dispose();

                            var memoryStream = new MemoryStream(imageBytes);
                            bmp.SetSource(memoryStream);
                        }
                        catch (IsolatedStorageException e)
                        {
                            System.Diagnostics.Debug.WriteLine(e.Message);
                        }
                        catch (Exception e)
                        {
                        }

                        // Decoding failures other than storage errors are swallowed, and an empty
                        // bitmap is returned.
                        return bmp;
                    }
                    else
                    {
                        Uri uri = new Uri(absImg, UriKind.Absolute);
                        System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage(uri);
                        try
                        {
                            WebClient wc = new WebClient();
                            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_DownloadCompleted_Content);
                            wc.OpenReadAsync(uri, absImg);
                        }
                        catch (IsolatedStorageException e)
                        {

                        }


                        return bmp;
                    }
                }

                return null;

            }
            set { }
        }
        [DataMember]
        public string show { get; set; }

        /// <summary>
        /// Picks a background for this item from the last category in App.path. Its bgcolor becomes
        /// a brush with bgalpha as opacity. A "full" scheme colours every item, while "alternate"
        /// colours only some items, using flags shared in App that every read of this property
        /// changes.
        /// </summary>
        public System.Windows.Media.Brush LayoutOption
        {
            get
            {
                if (App.path.Count > 0)
                {
                    Categoria parent = App.path[App.path.Count - 1];
                    if (parent.layoutoption != null && parent.layoutoption.bgcolor != null)
                    {
                        System.Windows.Media.Brush b = App.GetBrushFromHexString(parent.layoutoption.bgcolor);
                        b.Opacity = parent.layoutoption.bgalpha;
                        if (parent.layoutoption.bgscheme != null)
                        {
                            if (parent.layoutoption.bgscheme.Equals("full"))
                                return b;
                            else if (parent.layoutoption.bgscheme.Equals("alternate"))
                            {
                                // In a list layout, or when no layout is set, each read flips
                                // App.alternateRowColor, so consecutive items alternate.
                                if (parent.layout == null || parent.layout.Equals("list"))
                                {
                                    App.alternateRowColor = !App.alternateRowColor;
                                }
                                else if (parent.layout.Equals("grid"))
                                {
                                    // In a grid, the counter groups reads into rows. Image grids
                                    // flip the colour when the counter reaches 3. Starting from 0,
                                    // reads four, seven and ten flip it, giving rows of three,
                                    // while other grids flip at 2 for rows of two.
                                    if (parent.option != null && parent.option.urltype != null && parent.option.urltype.Equals("image"))
                                    {
                                        if (App.alternateRowColorGrid == 3)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    else
                                    {
                                        if (App.alternateRowColorGrid == 2)
                                        {
                                            App.alternateRowColor = !App.alternateRowColor;
                                            App.alternateRowColorGrid = 0;
                                        }
                                    }
                                    // The counter is incremented after the check on every grid
                                    // read, including the read that reset it to zero.
                                    App.alternateRowColorGrid++;
                                }
                                else
                                    return b;
                                // Only items read while the shared flag is true get the brush; the
                                // others get no background.
                                if (App.alternateRowColor)
                                {
                                    return b;
                                }
                                return null; 
                            }
                            else
                                return null;
                        }
                    }
                    else
                        return null;
                }
                // Also reached when bgscheme is null, so a colour without a scheme yields no
                // background.
                return null;
            }
            set { }
        }

        public XMLItem() { }

        public XMLItem(string title, string description, string data, string thumb, string link, string content, string show)
        {
            this.title = title;
            this.description = description;
            this.data = data;
            this.thumb = thumb;
            this.link = link;
            this.content = content;
            this.show = show;
        }

        /// <summary>
        /// Saves a finished thumbnail download under the hash of the URL passed as UserState. A
        /// failed download is skipped.
        /// </summary>
        void wc_DownloadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            String absImg = (String)e.UserState;

            if (e.Error == null)
            {
                string urlMD5 = MD5Core.GetHashString(absImg);
                try
                {
                    IsolatedStorageFile isf;
                    isf = IsolatedStorageFile.GetUserStoreForApplication();
                    // An existing file is left untouched, so when two downloads of the same image
                    // finish, the first one written is kept.
                    if (!isf.FileExists(urlMD5))
                    {
                        IsolatedStorageFileStream imageFile = isf.OpenFile(urlMD5, FileMode.Create);
                        Byte[] buffer = new Byte[e.Result.Length];
                        // The whole response is read with a single Read call sized to the stream
                        // length.
                        e.Result.Read(buffer, 0, (int)e.Result.Length);
                        imageFile.Write(buffer, 0, buffer.Length);
                        imageFile.Dispose();
                        imageFile.Close();
                    }
                }
                catch (IsolatedStorageException e1)
                {
                    System.Diagnostics.Debug.WriteLine(e1.Message);
                }
            }
        }

        /// <summary>
        /// Same as the thumbnail handler, but writes into cachedImagesDirectory, and storage errors
        /// are ignored without logging.
        /// </summary>
        void wc_DownloadCompleted_Content(object sender, OpenReadCompletedEventArgs e)
        {
            String absImg = (String)e.UserState;

            if (e.Error == null)
            {
                string urlMD5 = MD5Core.GetHashString(absImg);
                try
                {
                    IsolatedStorageFile isf;
                    isf = IsolatedStorageFile.GetUserStoreForApplication();
                    if (!isf.FileExists(cachedImagesDirectory+"\\"+urlMD5))
                    {
                        IsolatedStorageFileStream imageFile = isf.OpenFile(cachedImagesDirectory+"\\"+urlMD5, FileMode.Create);
                        Byte[] buffer = new Byte[e.Result.Length];
                        e.Result.Read(buffer, 0, (int)e.Result.Length);
                        imageFile.Write(buffer, 0, buffer.Length);
                        imageFile.Dispose();
                        imageFile.Close();
                    }
                }
                catch (IsolatedStorageException e1)
                {

                }
            }
        }
    }
}
