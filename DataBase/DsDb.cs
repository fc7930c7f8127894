/*
 * Reads and writes a SQLite database of novels, novel categories and download tasks. Novel,
 * NovelClass and DownloadTask each build one parameterised SQL string per method and pass it, with
 * a SQLiteParameter array, to SqliteHelper. SqliteHelper opens a new connection for every call,
 * copies the parameters onto a command and runs it. Updates and deletes report true when at least
 * one row was affected, inserts return the new row id, and reads return a DataTable. Category id 0
 * means "no category": Novel.List treats it as "all novels", and NovelClass.Del moves a deleted
 * category's novels to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using Common;

namespace DataBase
{
    public class Novel
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns>自增ID</returns>
        public int Add(int novelClass, string name,string filePath,string bookMark)
        {
            // The SQLiteParameter array is passed straight in as SqliteHelper's params object[]
            // through array covariance, not wrapped as a single element, so PrepareCommand
            // iterates the parameters themselves.
            SQLiteParameter[] p = new SQLiteParameter[5];
            p[0] = new SQLiteParameter("@name", name);
            p[1] = new SQLiteParameter("@novelClass", novelClass);
            p[2] = new SQLiteParameter("@filePath", filePath);
            p[3] = new SQLiteParameter("@bookMark", bookMark);
            // The one @lastReadTime value is bound to both lastReadTime and addtime in the INSERT,
            // so a new novel's read time equals its add time and it sorts first in List.
            p[4] = new SQLiteParameter("@lastReadTime", DateTime.Now);
            // The trailing SELECT last_insert_rowid() runs in the same command and connection as
            // the INSERT, which is why it returns this row's id. SQLite tracks that value per
            // connection, so running it as a separate helper call, which opens a new connection,
            // would not return the id.
            string strSql = @"INSERT INTO T_Novel(name,novelClass,filePath,bookMark,lastReadTime,addtime)VALUES(@name,@novelClass,@filePath,@bookMark,@lastReadTime,@lastReadTime);SELECT last_insert_rowid();";
            return Tool.Cint(SqliteHelper.ExecuteScalar(strSql, p));
        }

        /// <summary>
        /// 小说列表
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable List(int novelClass)
        {
            // The WHERE clause is appended only when the filter is non-zero. For example, List(0)
            // returns every novel and List(3) only novels in class 3, both ordered with the most
            // recently read first.
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@novelClass", novelClass);
            string strSql = "select * from T_Novel";
            if (novelClass!=0)
                strSql += " where novelclass=@novelClass";
            strSql += " order by lastreadtime desc";
            return SqliteHelper.ExecuteDataset(strSql, p).Tables[0];
        }

        /// <summary>
        /// 单样信息
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>DataTable</returns>
        public DataTable One(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@id", id);
            // An unknown id gives an empty table rather than null, so callers read the result
            // through Rows.Count.
            string strSql = "select * from T_Novel where id=@id";
            return SqliteHelper.ExecuteDataset(strSql, p).Tables[0];
        }

        /// <summary>
        /// 按FilePath获取ID
        /// </summary>
        /// <param name="filePath">FilePath</param>
        /// <returns>ID</returns>
        public static int GetIDByFilePath(string filePath)
        {            
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@filePath", filePath);
            // When several novels share a path, the id comes from whichever matching row SQLite
            // returns first. With no match ExecuteScalar yields null, and the int returned then
            // depends on Tool.Cint.
            string strSql = "select id from T_Novel where filePath=@filePath";
            return Tool.Cint(SqliteHelper.ExecuteScalar(strSql, p));
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>返回true/false</returns>
        public static bool Del(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@id", id);
            string strSql = "delete from T_Novel where id=@id;";
            // The result is true only if a row with this id existed; deleting an unknown id
            // returns false without an error.
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改小说名
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">name</param>
        /// <returns>返回true/false</returns>
        public bool UpdateName(int id, string name)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@name", name);
            p[1] = new SQLiteParameter("@id", id);
            // The brackets quote the column name; the update changes only the stored name, not
            // filePath.
            string strSql = "update T_Novel set [name]=@name where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改上次阅读位置
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="lastReadPosition">lastReadPosition</param>
        /// <returns>返回true/false</returns>
        public static bool UpdateLastReadPosition(int id, int lastReadPosition)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@lastReadPosition", lastReadPosition);
            p[1] = new SQLiteParameter("@id", id);
            // The position is stored as given, with no range check against the file's length.
            string strSql = "update T_Novel set lastReadPosition=@lastReadPosition where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改上次阅读时间
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>返回true/false</returns>
        public static bool UpdateLastReadTime(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            // DateTime.Now is the same clock Add uses, so after this call the novel moves to the
            // top of List's lastreadtime-descending order unless another was read later.
            p[0] = new SQLiteParameter("@lastReadTime", DateTime.Now);
            p[1] = new SQLiteParameter("@id", id);
            string strSql = "update T_Novel set lastReadTime=@lastReadTime where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改书签
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="bookmark">书签</param>
        /// <returns>返回true/false</returns>
        public static bool UpdateBookmark(int id, string bookmark)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@bookmark", bookmark);
            p[1] = new SQLiteParameter("@id", id);
            // The bookmark string is stored as given, with no length check.
            string strSql = "update T_Novel set bookmark=@bookmark where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改分类
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="novelClass">分类ID</param>
        /// <returns>返回true/false</returns>
        public static bool UpdateNovelClass(int id, int novelClass)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@novelClass", novelClass);
            p[1] = new SQLiteParameter("@id", id);
            // The class id is stored without checking that it exists in T_NovelClass; 0 puts the
            // novel in no class.
            string strSql = "update T_Novel set novelClass=@novelClass where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }
    }

    public class NovelClass  {
        /// <summary>
        /// 添加小说分类
        /// </summary>
        /// <param name="name">分类名称</param>
        /// <returns>自增ID</returns>
        public int Add(string name)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@name", name);
            // This uses the same insert-then-last_insert_rowid pattern as Novel.Add and relies on
            // the same single connection.
            string strSql = @"INSERT INTO T_NovelClass(name)VALUES(@name);SELECT last_insert_rowid();";
            return Tool.Cint(SqliteHelper.ExecuteScalar(strSql, p));
        }

        /// <summary>
        /// 小说分类列表
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable List()
        {
            // The empty array makes PrepareCommand's loop add nothing, so the query runs without
            // parameters.
            SQLiteParameter[] p = new SQLiteParameter[0];
            string strSql = "select * from T_NovelClass";
            return SqliteHelper.ExecuteDataset(strSql, p).Tables[0];
        }

        /// <summary>
        /// 单样信息
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>DataTable</returns>
        public DataTable One(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@id", id);
            string strSql = "select * from T_NovelClass where id=@id";
            return SqliteHelper.ExecuteDataset(strSql, p).Tables[0];
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>返回true/false</returns>
        public static bool Del(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@id", id);
            // Both statements run in one command. Novels in the class are first moved to class 0
            // and only then is the class row deleted, so no novel keeps the id of a category that
            // no longer exists. Because 0 is Novel.List's "no filter" value, those novels then
            // appear only in the unfiltered list.
            string strSql = "update T_Novel set novelClass=0 where novelClass=@id;delete from T_NovelClass where id=@id;";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改分类名称
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">name</param>
        /// <returns>返回true/false</returns>
        public bool UpdateName(int id, string name)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@name", name);
            p[1] = new SQLiteParameter("@id", id);
            // Only the category name changes; the id, which novels reference, stays the same.
            string strSql = "update T_NovelClass set [name]=@name where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }
    }

    public class DownloadTask
    {
        /// <summary>
        /// Add一个下载任务
        /// </summary>
        /// <param name="remark">remark</param>
        /// <param name="url">url</param>
        /// <param name="refUrl">refUrl</param>
        /// <param name="savepath">savepath</param>
        /// <param name="fileName">fileName</param>
        /// <param name="isFinished">isFinished</param>
        /// <param name="percent">percent</param>
        /// <param name="isDelete">isDelete</param>
        /// <param name="createTime">createTime</param>
        /// <returns>自增ID</returns>
        public static int Add(string remark, string url, string refUrl,string savepath, string fileName, bool isFinished, int percent, bool isDelete, DateTime createTime)
        {
            // The array order differs from the column order in the SQL, which is harmless because
            // parameters bind by name. Each name must match the SQL text exactly; for example,
            // @isDelete feeds the column isDeleted.
            SQLiteParameter[] p = new SQLiteParameter[9];
            p[0] = new SQLiteParameter("@remark", remark);
            p[1] = new SQLiteParameter("@url", url);
            p[2] = new SQLiteParameter("@savepath", savepath);
            p[3] = new SQLiteParameter("@createTime", createTime);
            p[4] = new SQLiteParameter("@isFinished", isFinished);
            p[5] = new SQLiteParameter("@percent", percent);
            p[6] = new SQLiteParameter("@isDelete", isDelete);
            p[7] = new SQLiteParameter("@fileName", fileName);
            p[8] = new SQLiteParameter("@refUrl", refUrl);
            // The caller supplies createTime here, whereas IsFinished lets SQLite stamp
            // finishedtime itself.
            string strSql = @"INSERT INTO T_DownloadTask(remark,url,refUrl,savepath,percent,isDeleted,createTime,isFinished,fileName)VALUES(@remark,@url,@refUrl,@savepath,@percent,@isDelete,@createTime,@isFinished,@fileName);SELECT last_insert_rowid();";
            return Tool.Cint(SqliteHelper.ExecuteScalar(strSql, p));
        }

        /// <summary>
        /// 下载任务列表
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable List(int isFinish)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@isFinish", isFinish);
            string strSql = "select * from T_DownloadTask";
            // Only a positive value filters. List(1) returns finished tasks, while List(0) returns
            // every task, with finished ones first because of the isfinished desc ordering.
            if (isFinish > 0)
                strSql += " where isFinished=@isFinish";
            strSql += " order by isfinished desc";
            return SqliteHelper.ExecuteDataset(strSql, p).Tables[0];
        }

        /// <summary>
        /// 任务已完成
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="isfinish">是否完成</param>
        /// <param name="fileName">下载到的文件名(wgz.mp4)</param>
        /// <returns>返回true/false</returns>
        public static bool IsFinished(int id, string fileName, bool isfinish, int downSpeed)
        {
            SQLiteParameter[] p = new SQLiteParameter[4];
            p[0] = new SQLiteParameter("@id", id);
            p[1] = new SQLiteParameter("@fileName", fileName);
            p[2] = new SQLiteParameter("@isfinish", isfinish);
            p[3] = new SQLiteParameter("@downSpeed", downSpeed);
            // finishedtime comes from SQLite's datetime('now','localtime'), which is the
            // database's local time as text, not a .NET DateTime parameter like the Novel
            // timestamps.
            string strSql = "update T_DownloadTask set fileName=@fileName,isFinished=@isfinish,downSpeed=@downSpeed,finishedtime=datetime('now', 'localtime') where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 修改FileName
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">FileName</param>
        /// <returns>返回true/false</returns>
        public static bool UpdateFileName(int id,string name)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@name", name);
            p[1] = new SQLiteParameter("@id", id);
            string strSql = "update T_DownloadTask set fileName=@name where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// The size is taken as a long, so values beyond the int range are stored without
        /// truncation.
        /// </summary>
        public static bool UpdateSize(int id ,long size)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@size", size);
            p[1] = new SQLiteParameter("@id", id);
            string strSql = "update T_DownloadTask set size=@size where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 暂停下载
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="percent">percent</param>
        /// <param name="downSpeed">downSpeed</param>
        /// <returns>返回true/false</returns>
        public static bool Pause(int id, float percent, int downSpeed)
        {
            // Pause persists the current progress and speed without touching isFinished. Here
            // percent is a float, while Add takes an int.
            SQLiteParameter[] p = new SQLiteParameter[3];
            p[0] = new SQLiteParameter("@percent", percent);
            p[1] = new SQLiteParameter("@id", id);
            p[2] = new SQLiteParameter("@downSpeed", downSpeed);
            string strSql = "update T_DownloadTask set percent=@percent,downSpeed=@downSpeed where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// Unlike its neighbours this is an instance method. It sets only the soft-delete flag and
        /// keeps the row: b true moves the task to the dustbin, b false restores it, and Del
        /// removes it permanently.
        /// </summary>
        public bool ToDustbin(int id,bool b)
        {
            SQLiteParameter[] p = new SQLiteParameter[2];
            p[0] = new SQLiteParameter("@b", b);
            p[1] = new SQLiteParameter("@id", id);
            string strSql = "update T_DownloadTask set IsDeleted=@b where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        public static bool DownloadAgain(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@id", id);
            // This marks the task unfinished, clears its finish time and takes it out of the
            // dustbin in one update. It leaves percent, downSpeed, size and fileName as they were.
            string strSql = "update T_DownloadTask set isFinished=0,finishedTime=null,IsDeleted=0 where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>返回true/false</returns>
        public static bool Del(int id)
        {
            SQLiteParameter[] p = new SQLiteParameter[1];
            p[0] = new SQLiteParameter("@id", id);
            // This is a hard delete, unlike ToDustbin; the row cannot be restored afterwards.
            string strSql = "delete from T_DownloadTask where id=@id";
            return SqliteHelper.ExecuteNonQuery(strSql, p) > 0;
        }

    }

    public class SqliteHelper
    {
        public static SQLiteConnection GetSQLiteConnection()
        {
            // A new connection object is made on every call. The root path and configured database
            // path are joined by plain concatenation, so one of them must supply the directory
            // separator.
            return new SQLiteConnection("Data Source=" + Tool.RootPath + SoftConfig.GetInstance().DataBasePath);
        }

        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, string cmdText, params object[] p)
        {
            // Opening the connection here means every Execute method receives an open connection.
            // ExecuteReader depends on this because the reader is created immediately afterwards.
            if (conn.State != ConnectionState.Open) conn.Open();
            // Clearing first means a reused command never keeps parameters from an earlier text.
            cmd.Parameters.Clear();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 30;

            // A null p adds no parameters. Each element must be a SQLiteParameter, or the foreach
            // cast throws InvalidCastException. Only the name and value are copied, so a DbType or
            // direction set on the caller's parameter is not carried over.
            if (p != null)
            {
                foreach (SQLiteParameter a in p)
                    cmd.Parameters.AddWithValue(a.ParameterName, a.Value);
            }
        }
         
        /// <summary>  
        /// 执行查询语句, 返回DataSet  
        /// </summary>  
        /// <param name="cmdText">查询语句. 使用p标记参数, 例如: select * from Test where Name=@Name and Age=@Age</param>  
        /// <param name="p">参数s</param>  
        /// <returns>DataSet</returns>  
        public static DataSet ExecuteDataset(string cmdText, params object[] p)
        {
            // The DataSet is disconnected, so it remains usable after the using block disposes the
            // connection.
            DataSet ds = new DataSet();
            SQLiteCommand cmd = new SQLiteCommand();
            using (SQLiteConnection conn = GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                // Fill creates Tables[0] even when the query returns no rows, which is why callers
                // can index Tables[0] safely on empty results.
                da.Fill(ds);
            } 
            return ds;
        }

        /// <summary>  
        /// 获取第一行  
        /// </summary>  
        /// <param name="cmdText">cmdText</param>  
        /// <param name="p">参数s</param>  
        /// <returns>第一行</returns>  
        public static DataRow ExecuteDataRow(string cmdText, params object[] p)
        {
            DataSet ds = ExecuteDataset(cmdText, p);
            // This returns the first row, or null when there is no table or no rows; callers must
            // check for null.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }

        /// <summary>  
        /// 执行语句, 返回受影响行数  
        /// </summary>  
        /// <param name="cmdText">cmdText</param>  
        /// <param name="p">参数s</param>  
        /// <returns>受影响行数</returns>  
        public static int ExecuteNonQuery(string cmdText, params object[] p)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            using (SQLiteConnection conn = GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);
                // Returning inside the using block still disposes the connection once the
                // statement has run. For multi-statement text such as NovelClass.Del, the count
                // comes from System.Data.SQLite's handling of all the statements.
                return cmd.ExecuteNonQuery();
            } 
        }

        /// <summary>  
        /// 执行查询语句, 返回SQLiteDataReader DataReader略比DataAdapter快, 但用完要马上关闭  
        /// </summary>  
        /// <param name="cmdText">cmdText</param>  
        /// <param name="p">参数s</param>  
        /// <returns>SQLiteDataReader</returns>  
        public static SQLiteDataReader ExecuteReader(string cmdText, params object[] p)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            // The connection is not in a using block because the returned reader must keep it
            // open. CommandBehavior.CloseConnection closes it when the caller closes or disposes
            // the reader, so the caller owns that cleanup.
            SQLiteConnection conn = GetSQLiteConnection();
            try
            {
                PrepareCommand(cmd, conn, cmdText, p);
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If preparing or executing fails, no reader exists to close the connection, so it
                // is closed here before the exception is rethrown unchanged.
                conn.Close();
                throw;
            }
        }

        /// <summary>  
        /// 获取DataSet中第一行第一列  
        /// </summary>  
        /// <param name="cmdText">cmdText</param>  
        /// <param name="p">参数s</param>  
        /// <returns>第一行第一列</returns>  
        public static object ExecuteScalar(string cmdText, params object[] p)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            using (SQLiteConnection conn = GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);
                // The result is the first column of the first result row, or null when no row is
                // returned.
                return cmd.ExecuteScalar();
            } 
        }

        /// <summary>  
        /// 分页 无参数时用法:ExecutePager(ref idx, 2, 20, sql, cntSql);  
        /// </summary>  
        /// <param name="recordCount">记录数, 如若为-1则重新读取</param>  
        /// <param name="pageIndex">pageIndex</param>  
        /// <param name="pageSize">pageSize</param>  
        /// <param name="cmdText">cmdText</param>  
        /// <param name="countText">countText</param>  
        /// <param name="p">参数s</param>  
        /// <returns>DataSet, 包括要查询的数据集(表名result)</returns>  
        public static DataSet ExecutePager(ref int recordCount, int pageIndex, int pageSize, string cmdText, string countText, params object[] p)
        {
            // A negative recordCount triggers the count query with the same parameters; any value
            // of zero or above is kept unchanged. A caller can therefore pass -1 for the first
            // page and reuse the returned count for later pages. int.Parse throws if the count
            // query returns null.
            if (recordCount < 0) recordCount = int.Parse(ExecuteScalar(countText, p).ToString());
            DataSet ds = new DataSet();
            SQLiteCommand cmd = new SQLiteCommand();
            using (SQLiteConnection conn = GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                // pageIndex is 1-based. For pageIndex 3 and pageSize 20, the start is (3-1)*20 =
                // 40, so rows 41 to 60 go into the table "result". The adapter reads and discards
                // the 40 skipped rows because cmdText itself is not limited here.
                da.Fill(ds, (pageIndex - 1) * pageSize, pageSize, "result");
            } 
            return ds;
        }
    }
}
