CREATE TABLE T_NovelClass(id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);
CREATE TABLE T_Novel(id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, novelClass INTEGER, filePath TEXT, bookMark TEXT, lastReadPosition INTEGER DEFAULT 0, lastReadTime DATETIME, addtime DATETIME);
CREATE TABLE T_DownloadTask(id INTEGER PRIMARY KEY AUTOINCREMENT, remark TEXT, url TEXT, refUrl TEXT, savepath TEXT, fileName TEXT, size INTEGER, percent REAL, downSpeed INTEGER, isFinished BOOLEAN, isDeleted BOOLEAN, createTime DATETIME, finishedTime DATETIME);
