using System;
using System.Net;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Collections.ObjectModel;
using System.Windows.Resources;
using System.Json;
using System.Text;

namespace dornedex
{
    //definisce la configurazione
    [DataContract]
    public class Configurazione
    {
        [DataMember]
        public string layout { get; set; }
        [DataMember]
        public LayoutOption layoutoption { get; set; }

        [DataMember]
        public ObservableCollection<Categoria> categories { get; set; }
        [DataMember]
        public bool adv { get; set; }
        [DataMember]
        public string info { get; set; }
		public ConfigurazioneStyles styles { get; set; }
        //costruttore di classe vuoto
        public Configurazione() {}

        //costruttore di classe
        public Configurazione(string layout, ObservableCollection<Categoria> categories, bool adv, ConfigurazioneStyles styles)
        {
            this.layout = layout;
            this.categories = categories;
            this.adv = adv;
			this.styles = styles;
        }

        //get della configurazione dal modello JSON
        public static Configurazione LoadConfigurazione()
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(@"config", UriKind.Relative));
            StreamReader sr = new StreamReader(sri.Stream);
            String info2Parse = sr.ReadToEnd();
            return JSONHelper.Deserialize<Configurazione>(info2Parse);
        }
		
		//carico la configurazione da un JSON string variable
		public static Configurazione LoadConfig(string json)
		{
			//convert JSON in Configurazione object
			Configurazione conf = JSONHelper.Deserialize<Configurazione>(json);
            // Only the lowpanel layout has a fixed slot count. Given more than 5 categories, the
            // first 4 are kept and a fifth "More" entry holds the rest; for example 7 categories
            // become 4 plus More with 3 children. Exactly 5 are left as they are.
            if ("lowpanel".Equals(conf.layout))
            {
            if (conf.categories.Count > 5)
            {
                //mantengo le sole prime 4 categorie, inserendo un "Ultimo" con le categorie all'interno
                ObservableCollection<Categoria> newCats = new ObservableCollection<Categoria>();
                for (int i = 0; i < conf.categories.Count && i < 4; i++)
                {
                    newCats.Add(conf.categories[i]);
                }
                Categoria[] remainingCats = new Categoria[conf.categories.Count - 4];
                for (int i = 4; i < conf.categories.Count; i++)
                {
                    remainingCats[i - 4] = conf.categories[i];
                }
                // The More item is built by deserializing JSON so that its nested option objects
                // exist but are empty rather than null, matching the shape that server categories
                // have.
                Categoria more = JSONHelper.Deserialize<Categoria>("{\"nome\":\"More\",\"img\":\"\",\"descrizione\":\"\",\"layoutoption\":{},\"pageoption\":{},\"option\":{},\"child\":[]}");
                more.child = remainingCats;
                newCats.Add(more);
                conf.categories = newCats;
            }
            }
			return conf;
		}
		
		//carico i dati del file Styles
		public static ConfigurazioneStyles LoadConfigStyles(string json)
		{
		    //convert JSON in Configurazione object
            return JSONHelper.Deserialize<ConfigurazioneStyles>(json);
        }
		
        //download del file JSON dal server
		public static void DownloadJson(Action<Configurazione> callback){
			// The md5 values stay empty when nothing is cached, and sending an empty md5 tells the
			// server there is no local copy.
			String md5="";
			String json="";

			String md5Styles = "";
		    String jsonStyles = "";
	        
            //download JSON file
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();

            if (isf.FileExists(App.jsonFileName))
            {
                try
                {

                    var reader = new StreamReader(isf.OpenFile(App.jsonFileName, FileMode.Open, FileAccess.Read));
                    json = reader.ReadToEnd();
                    reader.Close();
                    // The hash of the cached text is sent so the server can reply with an empty
                    // body when the content has not changed; the code then relies on the cache.
                    md5 = MD5Core.GetHashString(json).ToLower();
                }
                catch (IsolatedStorageException ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
            if (isf.FileExists(App.jsonStylesFileName))
            {
                try
                {

                    var reader = new StreamReader(isf.OpenFile(App.jsonStylesFileName, FileMode.Open, FileAccess.Read));
                    jsonStyles = reader.ReadToEnd();
                    reader.Close();
                    md5Styles = MD5Core.GetHashString(jsonStyles).ToLower();
                }
                catch (IsolatedStorageException ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
            //la chiamata al JSON passa l'url, l'md5 del file
            var webRequest = (HttpWebRequest)WebRequest.Create(App.getJsonURL);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            //scrivo lo stream
            webRequest.BeginGetRequestStream((ar) =>
            {
                var stream = webRequest.EndGetRequestStream(ar);
                string body = "url=" + HttpUtility.UrlEncode(App.jsonURL) + "/infos&md5=" + HttpUtility.UrlEncode(md5);

                byte[] data = Encoding.UTF8.GetBytes(body);
                stream.Write(data, 0, data.Length);
                stream.Close();
                webRequest.BeginGetResponse((ar2) =>
                {
                    try
                    {
                        var webResponse = (HttpWebResponse)webRequest.EndGetResponse(ar2);
                        var responseStream = webResponse.GetResponseStream();
                        var streamReader = new StreamReader(responseStream);
                        string newJson = streamReader.ReadToEnd();
                        //Stream closing
                        responseStream.Close();
                        streamReader.Close();
                        webResponse.Close();
						
						Configurazione newConfig=null;
						
						// An empty reply with a cached file reuses the cached json. A non-empty
						// reply is parsed before it replaces the cache, so a malformed reply is
						// never saved.
						if(isf.FileExists(App.jsonFileName) && newJson.Equals("") ){
						//nulla da fare ho il file scaricato
						newConfig = Configurazione.LoadConfig(json);
						}else if(!newJson.Equals("")){
						//load delle info di configurazione
						newConfig = Configurazione.LoadConfig(newJson);
						//ho ricevuto un risultato valido dal server, salvo il nuovo JSON in Isolated Storage
						try
						{
							StreamWriter streamWriter = new StreamWriter(isf.OpenFile(App.jsonFileName, FileMode.Create, FileAccess.Write));
							streamWriter.Write(newJson);
							streamWriter.Close();
						}
						catch (IsolatedStorageException ex)
						{
							Debug.WriteLine(ex.Message);
						}
						}else{
						//il JSON è vuoto non mi è stata caricata alcuna configurazione precedente
						newConfig = Configurazione.LoadConfig("");
						}
						
						//download del file di configurazione styles (2a pagina)
                        var webRequestStyles = (HttpWebRequest)WebRequest.Create(App.getJsonURL);
                        webRequestStyles.Method = "POST";
                        webRequestStyles.ContentType = "application/x-www-form-urlencoded";

                        webRequestStyles.BeginGetRequestStream((arStyles) =>
                        {
                            var streamStyles = webRequestStyles.EndGetRequestStream(arStyles);
                            String bodyStyles = "url=" + HttpUtility.UrlEncode(App.jsonURL) + "/styles&md5=" + HttpUtility.UrlEncode(md5Styles);

                            byte[] dataStyles = Encoding.UTF8.GetBytes(bodyStyles);
                            streamStyles.Write(dataStyles, 0, dataStyles.Length);
                            streamStyles.Close();
                            webRequestStyles.BeginGetResponse((ar2Styles) =>
                            {
                                try
                                {
                                    var webResponseStyles = (HttpWebResponse)webRequestStyles.EndGetResponse(ar2Styles);
                                    var responseStreamStyles = webResponseStyles.GetResponseStream();
                                    var streamReaderStyles = new StreamReader(responseStreamStyles);
                                    string newJsonStyles = streamReaderStyles.ReadToEnd();
                                    //Stream closing
                                    responseStreamStyles.Close();
                                    streamReaderStyles.Close();
                                    webResponseStyles.Close();

                                    if (isf.FileExists(App.jsonStylesFileName) && newJsonStyles.Equals(""))
                                    {
                                        //nulla da fare ho il file scaricato
                                        if(newConfig != null)
                                            newConfig.styles = Configurazione.LoadConfigStyles(jsonStyles);
                                        // The callback can receive a null newConfig;
                                        // ProcessConfigResult accepts a null config.
                                        callback(newConfig);
                                    }
                                    else if (!newJsonStyles.Equals(""))
                                    {
                                        // Parsed before it replaces the cache, as the configuration is.
                                        ConfigurazioneStyles newStyles = Configurazione.LoadConfigStyles(newJsonStyles);
                                        //ho ricevuto un risultato valido dal server, salvo il nuovo JSON in Isolated Storage
                                        try
                                        {
                                            StreamWriter streamWriterStyles = new StreamWriter(isf.OpenFile(App.jsonStylesFileName, FileMode.Create, FileAccess.Write));
                                            streamWriterStyles.Write(newJsonStyles);
                                            streamWriterStyles.Close();
                                        }
                                        catch (IsolatedStorageException ex)
                                        {
                                            Debug.WriteLine(ex.Message);
                                        }
                                        if(newConfig != null)
                                            newConfig.styles = newStyles;
                                        callback(newConfig);
                                    }
                                    else
                                    {
                                        //il JSON è vuoto non mi è stata caricata alcuna configurazione precedente
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (isf.FileExists(App.jsonStylesFileName))
                                    {
                                        if(newConfig != null)
                                            newConfig.styles = Configurazione.LoadConfigStyles(jsonStyles);
                                        callback(newConfig);
                                    }
                                    // With no cached styles the configuration is still handed
                                    // on, and ProcessConfigResult gives it the default styles.
                                    else
                                        callback(newConfig);
                                    
                                    Debug.WriteLine(ex.Message);
                                }
                            }, webRequestStyles);
                        }, webRequestStyles);
					}
					catch (Exception ex)
					{
						// If the main request fails, or its reply does not parse, the cached
						// configuration is used when both cache files exist; otherwise the caller
						// is told with a null configuration.
						if (isf.FileExists(App.jsonFileName) && isf.FileExists(App.jsonStylesFileName))
						{
							Configurazione newConfig = Configurazione.LoadConfig(json);
							newConfig.styles = Configurazione.LoadConfigStyles(jsonStyles);
							callback(newConfig);
						}
						else
							callback(null);
                        Debug.WriteLine(ex.Message);
					}
				}, webRequest);
			}, webRequest);
		}
	}
}
