using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace dornedex.ViewModels
{
    public class XMLFeedViewModel : INotifyPropertyChanged
    {
        //implement notification so that we can fire event handlers when the background thread has loaded the articles (and the main thread has been notified)
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        //store the returned array of XML items
        public ObservableCollection<XMLItem> _items;
        public Infos _infos;
        private XMLFeed feed;

        public XMLFeed Feed
        {
            get
            {
                return feed;
            }
            private set
            {
                feed = value;
            }
        }

        public XMLFeedViewModel()
        {
        }

        //constructor to get feed from web
        public XMLFeedViewModel(string xmlUrl, int pid, Action callback)
        {
            Action<XMLFeed> _callback;

            Items = new ObservableCollection<XMLItem>();
            
            // The wrapper first hands the feed to the UI thread, then calls the caller's callback;
            // BeginInvoke only queues the assignment, so callback may run before Items and Infos
            // are set.
            _callback = delegate(XMLFeed resultFeed)
            {
                ProcessFeedResult(resultFeed);
                callback();
            };
            // With no category DownloadFeed calls only _callback, whether the feed came or not;
            // callback also fills the childCallback place, which is left uncalled here.
            XMLFeed.DownloadFeed(_callback, callback, xmlUrl, pid, null);
        }

        //constructor to filter a loaded feed by a search text
        public XMLFeedViewModel(ObservableCollection<XMLItem> itemsCollection, string search)
        {
            Items = new ObservableCollection<XMLItem>();
            foreach (XMLItem item in itemsCollection)
            {
                // Matching is a case-sensitive ordinal substring test; an empty search keeps every
                // item, and a null title or content throws here.
                if(item.title.Contains(search)  || item.content.Contains(search))
                    Items.Add(item);
            }
        }

        //collections of items
        public ObservableCollection<XMLItem> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                // Only a new collection instance raises "Items"; changes inside the same
                // collection are reported by the collection itself.
                if (value != _items)
                {
                    _items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }
        public Infos Infos
        {
            get
            {
                return _infos;
            }
            set
            {
                if (value != _infos)
                {
                    _infos = value;
                    NotifyPropertyChanged("Infos");
                }
            }
        }
        public void ProcessFeedResult(XMLFeed feed)
        {
            // The download completes on a background thread, so the bound properties are set
            // through the dispatcher to raise change notifications on the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.Feed = feed;
                // A null feed keeps the previous Items and Infos.
                if (this.Feed != null)
                {
                    Items = this.Feed.items;
                    Infos = this.Feed.infos;
                }
            });
        }
    }
}
