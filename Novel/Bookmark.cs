using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using System.Security;
using Common;

namespace Novel
{    
	public class Bookmark
	{
		public class BookmarkItem
		{
			private int _LastReadPosition;
			private DateTime _Time;
			public int LastReadPosition
			{ 
				set{ _LastReadPosition = value;}
				get{ return _LastReadPosition;}
			}
			public DateTime Time
			{
				set{ _Time = value;}
				get{ return _Time;}
			}
			private string _Depict;
			public string Depict
			{
				set{ _Depict = value;}
				get{ return _Depict;}
			}
			private string _Name;
			public string Name
			{
				set{ _Name = value;}
				get{ return _Name;}
			}	
			private string _ID;
			public string ID
			{
				set{ _ID = value;}
				get{ return _ID;}
			}
		}

		private int _NovelID;
        /// <summary>
        /// 小说ID
        /// </summary>
        public int NovelID
		{
			set{ _NovelID = value;}
			get{ return _NovelID;}
		}
		private string _BookmarkPath;
        /// <summary>
        /// 书签路径
        /// </summary>
        public string BookmarkPath
		{
			set{ _BookmarkPath = value;}
			get{ return _BookmarkPath;}
		}
		private List<BookmarkItem> _Bookmarks;
        /// <summary>
        /// 一本小说的书签集合
        /// </summary>
        public List<BookmarkItem> Bookmarks
		{
			set{ _Bookmarks = value;}
			get{ return _Bookmarks;}
		}
        /// <summary>
        /// 添加书签
        /// </summary>
        /// <param name="err">错误信息</param>
        /// <param name="bookmarkItem">要添加的书签项</param>
		public bool AddBookmarkItem(ref string err, BookmarkItem bookmarkItem)
		{
			Novel novel = new Novel();
			novel.ID = NovelID;
			if(novel.ReadOne())
			{
				BookmarkPath = novel.Bookmark;
				Load();
				// Bookmarks is null here only when Load found no file to read or could not read it.
				if(Bookmarks==null)
					err = "书签文件不存在或无法读取";
				else
				{
					Bookmarks.Add(bookmarkItem);
      				Update();
					return true;
				}
			}
			return false;
		}
        /// <summary>
        /// 返回一个指定ID的书签
        /// </summary>
        /// <param name="id">书签ID</param>
        /// <returns>BookmarkItem</returns>
        public BookmarkItem GetBookmarkItem(string id)
		{
			// Returns null when no ID matches. Bookmarks must already be loaded.
			return Bookmarks.Find(delegate(BookmarkItem bi){return bi.ID==id;});
		}
        /// <summary>
        /// 新建书签文件
        /// </summary>
		public bool NewBookmark()
		{
			Novel novel = new Novel();
			novel.ID = NovelID;
			if(novel.ReadOne())
			{
				string i = "";
				string bmpath = "/" + novel.Name + "_" + novel.ID.ToString() + i + ".bookmark";
				// The counter is appended straight after the ID. For ID 5 with counter 1 the file
				// becomes "_51.bookmark".
				while(File.Exists(Tool.RootPath + "bookmark" + bmpath))
				{ 
					i = (Tool.Cint(i) + 1).ToString();
					bmpath = "/" + novel.Name + "_" + novel.ID.ToString() + i + ".bookmark";
				}
				// The list is created only once the novel record holds the new path.
				if(Novel.UpdateBookmark(novel.ID,bmpath))
				{
					Bookmarks = new List<BookmarkItem>();
					return true;
				}
			}
			return false;
		}
        /// <summary>
        /// 加载书签
        /// </summary>
		public void Load()
		{
			if(BookmarkPath=="")
				return;
			// A leading "/" marks a path relative to the bookmark folder. The property is
			// overwritten with the full path, which later calls recognise by Tool.RootPath, since
			// a full path may start with "/" as well.
			if(BookmarkPath.Substring(0,1)=="/" && !BookmarkPath.StartsWith(Tool.RootPath))
				BookmarkPath = Tool.RootPath + "bookmark" + BookmarkPath;
			if(File.Exists(BookmarkPath))
			{
				// The list is replaced before parsing. A parse error leaves Bookmarks null, so
				// the file is not written over with the items read so far. An empty path or a
				// missing file leaves Bookmarks unchanged, which stays null if it was never set.
				Bookmarks = new List<BookmarkItem>();
				try
				{
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.Load(BookmarkPath);
					XmlElement root = xmldoc.DocumentElement;
					XmlNodeList bookmarksNode = root.SelectNodes("BookmarkItem");
					BookmarkItem bi;
					foreach(XmlNode bookmarkNode in bookmarksNode)
					{
						bi = new BookmarkItem();
						// Older files store the position under the old tag name, so it is tried
						// first and the new name is the fallback. Update only writes the new name,
						// so a Load followed by Update converts the file.
						if(bookmarkNode.SelectSingleNode("LastReddPosition")!=null)//旧的存储字段名字，变更为LastReadPosition
							bi.LastReadPosition = Tool.Cint(bookmarkNode.SelectSingleNode("LastReddPosition").InnerText);
						else
							bi.LastReadPosition = Tool.Cint(bookmarkNode.SelectSingleNode("LastReadPosition").InnerText);
						bi.Name = Tool.CStr(bookmarkNode.SelectSingleNode("Name").InnerText);
						bi.Time = Tool.CDate(bookmarkNode.SelectSingleNode("Time").InnerText);
						bi.Depict = Tool.CStr(bookmarkNode.SelectSingleNode("Depict").InnerText);
						bi.ID = Tool.CStr(bookmarkNode.SelectSingleNode("ID").InnerText);
						Bookmarks.Add(bi);
					}
				}
				catch
				{
					Bookmarks = null;
				}
			}
			else
			{	

			}
		}
        /// <summary>
        /// 更新书签
        /// </summary>
		public void Update()
		{
			if(BookmarkPath.Substring(0,1)=="/" && !BookmarkPath.StartsWith(Tool.RootPath))
				BookmarkPath = Tool.RootPath + "bookmark" + BookmarkPath;
			string dir = "";
			if(BookmarkPath.LastIndexOf("/")>-1)
				dir = BookmarkPath.Substring(0,BookmarkPath.LastIndexOf("/"));
			else
				dir = BookmarkPath.Substring(0,BookmarkPath.LastIndexOf("\\"));
			if(!File.Exists(dir))
				Directory.CreateDirectory(dir);
			StringBuilder bookmark = new StringBuilder();
			bookmark.Append("<?xml version=\"1.0\"?>\r\n<Bookmarks>\r\n");
			foreach(BookmarkItem bi in Bookmarks)
			{
				bookmark.Append("<BookmarkItem>\r\n");
				// An item keeps its ID, so IDs obtained from an earlier Load still match after
				// Update; only an item without one gets a fresh GUID.
				if(string.IsNullOrEmpty(bi.ID))
					bi.ID = System.Guid.NewGuid().ToString();
				bookmark.Append("<ID>" + SecurityElement.Escape(bi.ID) + "</ID>\r\n");
				bookmark.Append("<Name>" + SecurityElement.Escape(bi.Name) + "</Name>\r\n");
				bookmark.Append("<LastReadPosition>" + bi.LastReadPosition + "</LastReadPosition>\r\n");			
				bookmark.Append("<Time>" + bi.Time + "</Time>\r\n");			
				// The description is wrapped in CDATA so it can hold markup characters; a "]]>" in
				// it is split over two CDATA sections.
				bookmark.Append("<Depict><![CDATA[" + Tool.CStr(bi.Depict).Replace("]]>", "]]]]><![CDATA[>") + "]]></Depict>\r\n");			
				bookmark.Append("</BookmarkItem>\r\n");			
			}
			bookmark.Append("</Bookmarks>");
			FileStream fs = new FileStream(BookmarkPath, FileMode.Create, FileAccess.Write);
			using(StreamWriter sw = new StreamWriter(fs))
				sw.Write(bookmark.ToString());
		}
	}
}
