/*
 * Two model classes, one for novels and one for novel categories, each sit over a matching
 * data-layer type in the DataBase namespace. Instance methods act on the object's own property
 * values through a per-instance data-access object. Static methods pass ids and values straight to
 * static data-layer calls. ReadOne looks up a row by the object's ID and copies its columns into
 * the properties through LoadDetail, so ID must be set before ReadOne is called.
 */
using System;
using System.Data;
using DataBase;
using System.Collections.Generic;
using Common;

namespace Novel
{
    public class Novel
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            get { return m_id; } set { m_id = value; }
        }
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return m_name; } set { m_name = value; }
        }
        /// <summary>
        /// NovelClass
        /// </summary>
        public int NovelClass
        {
            get { return m_novelClass; } set { m_novelClass = value; }
        }
        /// <summary>
        /// FilePath
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; } set { m_filePath = value; }
        }
        /// <summary>
        /// Bookmark
        /// </summary>
        public string Bookmark
        {
            get { return m_bookmark; } set { m_bookmark = value; }
        }
        /// <summary>
        /// LastReadTime
        /// </summary>
        public DateTime LastReadTime
        {
            get { return m_lastReadTime; } set { m_lastReadTime = value; }
        }
        /// <summary>
        /// LastReadPosition
        /// </summary>
        public int LastReadPosition
        {
            get { return m_lastReadPosition; } set { m_lastReadPosition = value; }
        }
        /// <summary>
        /// AddTime
        /// </summary>
        public DateTime AddTime
        {
            get { return m_addTime; } set { m_addTime = value; }
        }
        /// <summary>
        /// id is set to 0 first, so a caller still gets 0 when a duplicate is refused. A duplicate
        /// is any existing row whose FilePath lookup gives an id above zero. Only class, name, path
        /// and bookmark are sent to the insert, and success means the data layer returned a
        /// positive id.
        /// </summary>
        public bool Add(out int id)
        {
            id = 0;
            // 已存在返回false
            if (GetIDByFilePath(this.FilePath) > 0)
            {
                return false;
            }
            id = dal.Add(this.NovelClass,this.Name,this.FilePath,this.Bookmark);
            return id > 0 ? true : false;
        }
        public static DataTable List(int novelClass)
        {
            return DataBase.Novel.List(novelClass);
        }
        public static bool Del(int id)
        {
            return DataBase.Novel.Del(id);
        }
        public static int GetIDByFilePath(string filePath)
        {
            return DataBase.Novel.GetIDByFilePath(filePath);
        }
        /// <summary>
        /// Writes only Name, keyed by this ID, so ID must already hold the target row, for example
        /// after ReadOne or LoadDetail.
        /// </summary>
        public bool UpdateName()
        {
            return this.dal.UpdateName(this.ID, this.Name);
        }
        public static bool UpdateLastReadPosition(int id, int lastReadPosition)
        {
            return DataBase.Novel.UpdateLastReadPosition(id, lastReadPosition);
        }
        public static bool UpdateBookmark(int id,string bookmark)
        {
            return DataBase.Novel.UpdateBookmark(id, bookmark);
        }
        public static bool UpdateNovelClass(int id, int novelClass)
        {
            return DataBase.Novel.UpdateNovelClass(id, novelClass);
        }
        public static bool UpdateLastReadTime(int id)
        {
            return DataBase.Novel.UpdateLastReadTime(id);
        }
        /// <summary>
        /// Properties are filled only when exactly one row comes back. Zero or several rows return
        /// false and leave the object as it was.
        /// </summary>
        public bool ReadOne()
        {
            DataTable dtbl = this.dal.One(this.ID);
            if (dtbl.Rows.Count == 1)
            {
                this.LoadDetail(dtbl.Rows[0]);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Each column is read by name and turned to a string before conversion through the Tool
        /// helpers. The row must therefore carry all eight columns shown here, or the indexer
        /// throws.
        /// </summary>
        public void LoadDetail(DataRow dr)
        {
            this.ID = Tool.Cint(dr["ID"].ToString()); 
            this.NovelClass =Tool.Cint(dr["NovelClass"].ToString());
            this.Name = dr["Name"].ToString();
            this.FilePath =dr["FilePath"].ToString();
            this.Bookmark = dr["Bookmark"].ToString();
            this.LastReadTime = Common.Tool.CDate(dr["LastReadTime"].ToString());
            this.LastReadPosition = Common.Tool.Cint(dr["LastReadPosition"].ToString());
            this.AddTime = Common.Tool.CDate(dr["AddTime"].ToString());
        }
        private int m_id;
        private string m_name;
        private int m_novelClass;
        private string m_filePath;
        private string m_bookmark;
        private DateTime m_lastReadTime;
        private int m_lastReadPosition;
        private DateTime m_addTime;
        /// <summary>
        /// Each instance owns its own data-access object for ReadOne, Add and UpdateName. The
        /// static methods call static members of the same data type instead.
        /// </summary>
        private DataBase.Novel dal = new DataBase.Novel();
    }
    public class NovelClass
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        /// <summary>
        /// Unlike the novel Add, there is no duplicate check here. id is always assigned from the
        /// data layer's return value, and a positive id counts as success.
        /// </summary>
        public bool Add(out int id)
        {
            id = dal.Add(this.Name);
            return id > 0 ? true : false;
        }
        public static DataTable List()
        {
            return DataBase.NovelClass.List();
        }
        public static bool Del(int id)
        {
            return DataBase.NovelClass.Del(id);
        }
        public bool UpdateName()
        {
            return this.dal.UpdateName(this.ID,this.Name);
        }
        /// <summary>
        /// Same rule as the novel ReadOne: only an exact single-row result loads the ID and Name.
        /// </summary>
        public bool ReadOne()
        {
            DataTable dtbl = this.dal.One(this.ID);
            if (dtbl.Rows.Count == 1)
            {
                this.LoadDetail(dtbl.Rows[0]);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Only the ID and Name columns are read, so a row from the category list or a single-row
        /// lookup both fit.
        /// </summary>
        public void LoadDetail(DataRow dr)
        {
            this.ID = Tool.Cint(dr["ID"].ToString());
            this.Name = dr["Name"].ToString();
        }
        private int m_id;
        private string m_name;
        /// <summary>
        /// Used only by the instance methods. Each category object creates its own instance when it
        /// is constructed.
        /// </summary>
        private DataBase.NovelClass dal = new DataBase.NovelClass();
    }
}
