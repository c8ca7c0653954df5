/*
 * Stores SMS poll votes in a local SQL Server Compact database and reads them back for counts,
 * winners and CSV export. OpenVotesDB must run first: it creates the file and table if absent,
 * opens the one shared connection and prepares the insert, select, update and group-by commands
 * that later calls reuse. WriteVoteToDB hashes the sender number into the shared CIDHash field,
 * and ExistingVote, InsertPollRecord and UpdatePollRecord then read that field, so the hash must
 * be set before them. Inserts and deletes also keep the in-memory vote counts in
 * FrmMain.PollConfig in step with the table.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SmsVoter
{
    internal class DBHelper
    {

        /// <summary>
        /// Built once when the class is first used, so a later change to SmsVotePollDataPath is not
        /// seen here until the program starts again.
        /// </summary>
        static string connStr = ("Data Source = " + FrmMain.SystemConfig.SmsVotePollDataPath + @"\PollData.sdf");
        static SqlCeCommand insertCmd;
        static SqlCeCommand selectCmd;
        static SqlCeCommand updateCmd;
        static SqlCeCommand selectGroupBy;
        static SqlCeConnection conn;
        /// <summary>
        /// ASCII turns the caller number into bytes for hashing, so the same number string gives
        /// the same hash on every vote.
        /// </summary>
        static Encoding myEncoding = Encoding.ASCII;
        /// <summary>
        /// SHA-1 yields a 20-byte digest, matching the binary(20) PhoneNumHash column and the
        /// 20-byte parameters below.
        /// </summary>
        static SHA1 sha = new SHA1CryptoServiceProvider();
        /// <summary>
        /// Hash of the current sender, set by WriteVoteToDB and read by the record methods it
        /// calls; it holds only the most recent caller.
        /// </summary>
        static byte[] CIDHash;

        private DBHelper() { }

        internal static void CloseVotesDB()
        {
            // The prepared commands depend on this connection, so the query methods need
            // OpenVotesDB to run again after this.
            conn.Close();
        }

        internal static void OpenVotesDB()
        {
            if (!Directory.Exists(FrmMain.SystemConfig.SmsVotePollDataPath))
            {
                Directory.CreateDirectory(FrmMain.SystemConfig.SmsVotePollDataPath);
            }

            // CreateVotesDB runs before conn is assigned below because it uses and closes the same
            // conn field; a fresh connection is then opened for normal use.
            if (!File.Exists(FrmMain.SystemConfig.SmsVotePollDataPath + @"\PollData.sdf"))
            {
                CreateVotesDB();
            }

            conn = new SqlCeConnection(connStr);
            conn.Open();

            insertCmd = conn.CreateCommand();
            // Each command is prepared once here and reused for every vote; only parameter values
            // change per call.
            insertCmd.CommandText = "INSERT into PollVotes(PollID, Score, PhoneNumHash, PhoneNumber, DateTime, Comment) Values (@PollID, @Score, @PhoneNumHash, @PhoneNumber, @DateTime, @Comment)";
            // InsertPollRecord sets these by position, so this Add order (PollID, Score,
            // PhoneNumHash, PhoneNumber, DateTime, Comment) must stay in step with its indexes 0
            // to 5.
            insertCmd.Parameters.Add("@PollID", SqlDbType.TinyInt);
            insertCmd.Parameters.Add("@Score", SqlDbType.NChar, 1);
            insertCmd.Parameters.Add("@PhoneNumHash", SqlDbType.Binary, 20); //20 byte hash
            insertCmd.Parameters.Add("@PhoneNumber", SqlDbType.NVarChar, 20);
            insertCmd.Parameters.Add("@DateTime", SqlDbType.DateTime);
            insertCmd.Parameters.Add("@Comment", SqlDbType.NVarChar, 256);
            insertCmd.Prepare();

            selectCmd = conn.CreateCommand();
            selectCmd.CommandText = "SELECT PollID FROM PollVotes Where PollID = @PollID and PhoneNumHash = @PhoneNumHash";
            selectCmd.Parameters.Add("@PollID", SqlDbType.TinyInt);
            selectCmd.Parameters.Add("@PhoneNumHash", SqlDbType.Binary, 20);
            selectCmd.Prepare();

            updateCmd = conn.CreateCommand();
            updateCmd.CommandText = "UPDATE PollVotes SET Score = @NewScore, DateTime = @NewDateTime, Comment = @NewComment WHERE (PollID = @PollID and PhoneNumHash = @PhoneNumHash)";
            // UpdatePollRecord also sets values by position: PollID, PhoneNumHash, NewScore,
            // NewDateTime, NewComment are indexes 0 to 4.
            updateCmd.Parameters.Add("@PollID", SqlDbType.TinyInt);
            updateCmd.Parameters.Add("@PhoneNumHash", SqlDbType.Binary, 20);
            updateCmd.Parameters.Add("@NewScore", SqlDbType.NChar, 1);
            updateCmd.Parameters.Add("@NewDateTime", SqlDbType.DateTime);
            updateCmd.Parameters.Add("@NewComment", SqlDbType.NVarChar, 256);
            updateCmd.Prepare();

            selectGroupBy = conn.CreateCommand();
            // Per-score totals for one poll, largest first; e.g. score A with 5 votes and B with 2
            // come back as A then B.
            selectGroupBy.CommandText = "SELECT Score, COUNT(*) AS Total FROM PollVotes WHERE (PollID = @PollID) GROUP BY Score ORDER BY Total DESC";
            selectGroupBy.Parameters.Add("@PollID", SqlDbType.TinyInt);
            selectGroupBy.Prepare();

            // A failure while loading totals does not stop the open: the error is shown, and the
            // menu is still enabled and DBOpened set below.
            try
            {
                InitTotalVotesByPoll();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            FrmMain.MainForm.EnableOptionsMenu();
            FrmMain.DBOpened = true;
        }


        /// <summary>
        /// Helper method to create a new SMSVote database.
        /// </summary>
        private static void CreateVotesDB()
        {
            try
            {
                using (SqlCeEngine eng = new SqlCeEngine(connStr))
                {
                    // Creates an empty database file at the connection string path; the table and
                    // indexes are added next.
                    eng.CreateDatabase();
                }

                // After creating database, you can create other database objects
                // using SqlCeCommand.
                conn = new SqlCeConnection(connStr);
                conn.Open();

                SqlCeCommand cmd = conn.CreateCommand();
                cmd.CommandText = "CREATE TABLE PollVotes (PollID tinyint NOT NULL, PhoneNumHash binary(20) NOT NULL, Score nchar(1) NOT NULL, PhoneNumber nvarchar(20) NOT NULL, DateTime datetime NOT NULL, Comment nvarchar(256) NOT NULL)";
                cmd.ExecuteNonQuery();

                // The (PollID, PhoneNumHash) index serves the duplicate lookup and the update; the
                // next index on (PollID, Score) serves the per-score counts.
                cmd.CommandText = "CREATE INDEX PollIndex ON PollVotes (PollID, PhoneNumHash)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE INDEX PollScoreIndex ON PollVotes (PollID, Score)";
                cmd.ExecuteNonQuery();
            }

            finally
            {
                // Closed even when a step fails, so OpenVotesDB can open its own connection; an
                // exception still reaches the caller.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        private static bool ExistingVote(int currentPollId)
        {
            //Check PollId/PhoneNumber doesn't already exist!!! 
            selectCmd.Parameters["@PollID"].Value = currentPollId;
            // Uses the hash left by WriteVoteToDB rather than a value passed in.
            selectCmd.Parameters["@PhoneNumHash"].Value = CIDHash;
            
            object o = selectCmd.ExecuteScalar();
            // ExecuteScalar yields null when no row matches, so any returned PollID means this
            // number has already voted in this poll.
            if (o != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Call to write a vote.  This method will check if existing votes are
        /// PollId/PhoneNumber where not multivote.
        /// </summary>
        internal static void WriteVoteToDB(int pollId, char score, string CID, DateTime timeSent, string smsMessage)
        {
            //hash CID
            CIDHash = sha.ComputeHash(myEncoding.GetBytes(CID));

            // The poll's record mode decides whether a repeat sender is ignored, overwrites their
            // earlier row, or adds another row.
            Poll thisPoll = FrmMain.PollConfig.GetPollInfo(pollId);

            switch (thisPoll.recordMode)
            {
                // A repeat vote from the same number is dropped without any message.
                case Poll.RecordMode.firstVoteWins:
                    {  // record only if no existing vote
                        if (!ExistingVote(pollId))
                            InsertPollRecord(pollId, CID, score, thisPoll.anonymous, ref timeSent, smsMessage);
                        break;
                    }
                // The first vote inserts; later ones replace score, time and comment on the
                // existing row, keeping one row per number for the poll.
                case Poll.RecordMode.lastVoteWins:
                    {  // record new or updated records
                        if (!ExistingVote(pollId))
                            InsertPollRecord(pollId, CID, score, thisPoll.anonymous, ref timeSent, smsMessage);
                        else
                            UpdatePollRecord(pollId, score, ref timeSent, smsMessage);
                        break;
                    }
                case Poll.RecordMode.multivote:
                    {  //record all vote!!
                        InsertPollRecord(pollId, CID, score, thisPoll.anonymous, ref timeSent, smsMessage);
                        break;
                    }
                // Modes not listed above are handled like multivote.
                default: //record all vote
                    {
                        InsertPollRecord(pollId, CID, score, thisPoll.anonymous, ref timeSent, smsMessage);
                        break;
                    }
            }

        }


      
        /// <summary>
        /// Returns the affected row count. IncrementVote is not called because no row is added, and
        /// PhoneNumber is left unchanged.
        /// </summary>
        private static int UpdatePollRecord(int currentPollId, char currentScore, ref DateTime timeSent, string smsMessage)
        {
            updateCmd.Parameters[0].Value = currentPollId;
            updateCmd.Parameters[1].Value = CIDHash;
            updateCmd.Parameters[2].Value = currentScore;
            updateCmd.Parameters[3].Value = timeSent;
            // Comments longer than 255 characters are cut, e.g. a 300-character message keeps its
            // first 255.
            updateCmd.Parameters[4].Value = smsMessage.Length > 255 ? smsMessage.Substring(0, 255) : smsMessage;  //string comment

            return updateCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads CIDHash, so it must follow the hash assignment in WriteVoteToDB for the same CID;
        /// the in-memory poll count is raised by one after the insert.
        /// </summary>
        public static int InsertPollRecord(int currentPollID, string CID, char currentScore, bool anonymous, ref DateTime timeSent, string smsMessage)
        {
            insertCmd.Parameters[0].Value = currentPollID;
            insertCmd.Parameters[1].Value = currentScore;
            insertCmd.Parameters[2].Value = CIDHash;

            // Anonymous polls store an empty phone number but still store the hash, so repeat
            // detection keeps working without keeping the number.
            if (anonymous)
            {
                insertCmd.Parameters[3].Value = string.Empty;
            }
            else
            {
                // Cut to 20 characters to fit the nvarchar(20) column.
                insertCmd.Parameters[3].Value = CID.Length > 20 ? CID.Substring(0, 20) : CID;
            }

            insertCmd.Parameters[4].Value = timeSent;
            insertCmd.Parameters[5].Value = smsMessage.Length > 255 ? smsMessage.Substring(0,255) : smsMessage;  //string comment
                    
            int result = insertCmd.ExecuteNonQuery();
            FrmMain.PollConfig.IncrementVote(currentPollID);
            return result;

        }


        /// <summary>
        /// Reuses the shared prepared command; the caller owns the open reader and reads Score then
        /// Total from it.
        /// </summary>
        internal static SqlCeDataReader GetScoreCountByPollID(int pollId) 
        {
            selectGroupBy.Parameters["@PollID"].Value = pollId;
            return selectGroupBy.ExecuteReader();
        }

        internal static int GetVoteCountByPoll(int pollId)
        {
            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "SELECT count(*) FROM PollVotes Where PollID = @PollID";
            mySQLCeCommand.Parameters.Add("@PollID", SqlDbType.TinyInt).Value = pollId;
            object o = mySQLCeCommand.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }

        /// <summary>
        /// Counts rows for one poll whose one-character score equals the given string.
        /// </summary>
        internal static int GetVoteCountByPollScore(int pollId, string score)
        {
            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "select count(*) from pollvotes where pollid = @PollID and score = @Score";
            mySQLCeCommand.Parameters.Add("@PollID", SqlDbType.TinyInt).Value = pollId;
            mySQLCeCommand.Parameters.Add("@Score", SqlDbType.NChar, 1).Value = score;
            object o = mySQLCeCommand.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }

        internal static void InitTotalVotesByPoll()
        {
            // Sets the in-memory count only for polls that have rows; a poll with no rows gets no
            // call here.
            using (SqlCeCommand mySQLCeCommand = conn.CreateCommand())
            {
                mySQLCeCommand.CommandText = "SELECT PollID, COUNT(*) AS Total FROM PollVotes GROUP BY PollID";
                using (SqlCeDataReader reader = mySQLCeCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // PollID is stored as tinyint, so it is read as a byte and widened to int.
                        int pollID = reader.GetByte(0);
                        FrmMain.PollConfig.InitVoteCount(pollID, reader.GetInt32(1));
                        FrmMain.MainForm.InitPollCount(pollID);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every vote row of the poll with phone number and score, in no set order; the
        /// caller reads and disposes the reader.
        /// </summary>
        internal static SqlCeDataReader GetWinningRecord(int pollId)
        {
            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "SELECT PhoneNumber, Score from PollVotes where PollID = @PollID";
            mySQLCeCommand.Parameters.Add("@PollID", SqlDbType.TinyInt).Value = pollId;

            return mySQLCeCommand.ExecuteReader();
        }

        /// <summary>
        /// Same as above, limited to rows with the given score.
        /// </summary>
        internal static SqlCeDataReader GetWinningRecord(int pollId, string score)
        {
            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "SELECT PhoneNumber, Score from PollVotes where PollID = @PollID and Score = @Score";
            mySQLCeCommand.Parameters.Add("@PollID", SqlDbType.TinyInt).Value = pollId;
            mySQLCeCommand.Parameters.Add("@Score", SqlDbType.NChar).Value = score;

            return mySQLCeCommand.ExecuteReader();
        }


        internal static bool ClearVotesByPoll(int pollId)
        {
            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "DELETE FROM PollVotes Where PollID = @PollID";
            mySQLCeCommand.Parameters.Add("@PollID", SqlDbType.TinyInt).Value = pollId;

            // Runs the DELETE, ignoring the scalar result, then resets this poll's in-memory
            // count.
            mySQLCeCommand.ExecuteScalar();
            FrmMain.PollConfig.ClearVoteCount(pollId);

            // Returns true whenever no exception was thrown.
            return true;
        }

        internal static int ExportAllDataToCSV()
        {
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "SELECT * FROM PollVotes";

            // ExportData takes 99 as the signal to use the all-polls file name.
            return ExportData(mySQLCeCommand, 99);
        }

        internal static int ExportDataByPollID(int pollId)
        {
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "SELECT * FROM PollVotes Where PollID = @PollID";
            mySQLCeCommand.Parameters.Add("@PollID", SqlDbType.TinyInt).Value = pollId;
            
            return ExportData(mySQLCeCommand, pollId);
        }

        internal static void DeleteAllVoteData()
        {
            SqlCeCommand mySQLCeCommand = conn.CreateCommand();
            mySQLCeCommand.CommandText = "DELETE FROM PollVotes";
            mySQLCeCommand.ExecuteScalar();
            // Empties the table and resets every in-memory poll count to match.
            FrmMain.PollConfig.ClearAllVoteCounts();
        }

        /// <summary>
        /// Writes the command's rows to a CSV file in MyDocumentsPath and returns the number of
        /// data rows written, or -1 after showing any error.
        /// </summary>
        private static int ExportData(SqlCeCommand mySQLCeCommand, int pollId)
        {
            //Export as CSV with Poll ID, Score, Phone #, Vote Date, Comments
           
            System.Text.StringBuilder sb = new StringBuilder(350);

            int Count = 0;

            try
            {
                string fileName = "";
                System.Text.RegularExpressions.Regex replaceRX = new System.Text.RegularExpressions.Regex("[\";,']");
               
                sb.Remove(0, sb.Length);
                // E.g. pollId 7 gives ExportPoll7.csv, while 99 gives ExportPollAll.csv.
                if (pollId == 99)
                {
                    fileName = "ExportPollAll.csv";
                }
                else
                {
                    sb.Append("ExportPoll"); sb.Append(pollId.ToString()); sb.Append(".csv");

                    fileName = sb.ToString();
                }

                // The path is plain concatenation of MyDocumentsPath and the file name; any
                // earlier export of the same name is deleted and written again.
                if (File.Exists(FrmMain.SystemConfig.MyDocumentsPath + fileName))
                {   //Kill Old Reports
                    File.Delete(FrmMain.SystemConfig.MyDocumentsPath + fileName);
                }

                using (StreamWriter sw = new StreamWriter(FrmMain.SystemConfig.MyDocumentsPath + fileName, false))
                {
                    using (SqlCeDataReader reader = mySQLCeCommand.ExecuteReader())
                    {
                        sw.WriteLine("Poll ID, Score, Phone, Vote Date, Comments");
                        sw.Flush();

                        while (reader.Read())
                        {
                            sb.Remove(0, sb.Length);

                            // Ordinals follow the CREATE TABLE column order returned by SELECT *:
                            // 0 PollID, 1 PhoneNumHash (not exported), 2 Score, 3 PhoneNumber, 4
                            // DateTime, 5 Comment.
                            sb.Append(reader.GetByte(0));
                            sb.Append(",");
                            sb.Append(reader.GetString(2));  //Score
                            sb.Append(",");
                            // Removes double quotes, semicolons, commas and apostrophes so a value
                            // cannot add or split CSV columns.
                            sb.Append(replaceRX.Replace(reader.GetString(3), ""));  //Phone, stripped of ",;"',
                            sb.Append(",");
                            sb.Append(reader.GetDateTime(4));  //DateTime
                            sb.Append(",");
                            sb.Append(replaceRX.Replace(reader.GetString(5), "")); //Comments

                            sw.WriteLine(sb.ToString());
                            Count++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error Exporting data.  " + e.Message);
                // -1 tells the caller the export failed, whatever rows were written before the
                // error.
                Count = -1;
            }


            return Count;
        }



    }
}
