/*
 * Keeps up to ten polls in memory, indexed 0–9 by poll id, and stores their settings in the XML
 * document handled by DomBase. The constructor loads them with LoadPollConfig, and
 * ChangePollStatus, DeletePoll and SavePollConfig write them back. Incoming SMS text is checked in
 * two steps: IsValidPollDataFormat checks its shape, then IsPollOpenAndValidScore tests the score
 * against the poll's bracketed regex. When LogBadVote is set, each rejection is written to a CSV
 * log. Vote counts live only in memory, because SavePollConfig does not write them. Getters report
 * fixed defaults for undefined polls, and setters create the Poll on first use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GloveboxLib;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;

namespace SmsVoter
{
    public class DomPoll : DomBase
    {

        public DomPoll (string domFilePath, string domFileName) : base(domFilePath, domFileName)
        {
            // Runs after the base constructor, so the ItemCount and attributes it reads come from
            // the state DomBase has already set up.
            LoadPollConfig();
        }

        /// <summary>
        /// Entries of PollSettings' validation rule list: Custom, the blank first one, stands for a custom rule
        /// </summary>
        internal enum ValidationRuleIndex
        {
            Custom = 0
        }

        // ---------------------- Private Vars ---------------------- //

        private Poll[] PollInfo = new Poll[10];
        /// <summary>
        /// Only IncrememtInvalidMessagesSent changes this, and InvalidMessages reads it; nothing
        /// here resets it.
        /// </summary>
        private int invalidMessagesCount = 0;
        /// <summary>
        /// Becomes true the first time OpenLogFile creates the writer, so later log records reuse
        /// the same StreamWriter.
        /// </summary>
        private bool logFileOpen = false;
        private StreamWriter logfile;
        /// <summary>
        /// Shared buffer for WriteLogRecord, GetDescription and GetPollStats. Each of them clears
        /// it first, so its contents last only until the next of these calls; callers get a
        /// separate string from ToString.
        /// </summary>
        public StringBuilder description = new StringBuilder(30);

        // ------------------- Public Properties ------------------- //

        internal Poll GetPollInfo (int PollID)
        {
            // No null check here, so an undefined poll comes back as null, and an id outside 0–9
            // throws IndexOutOfRangeException.
            return PollInfo[PollID];
        }

        internal bool GetPollState(int pollId)
        {
            // An undefined poll counts as closed.
            if (PollInfo[pollId] == null)
            {
                return false;
            }
            else
            {
                return PollInfo[pollId].pollOpen;
            }
        }

        // ------------------- Private Methods ------------------- //

        private void OpenLogFile()
        {
            if (!this.logFileOpen)
            {
                // The StreamWriter(string) constructor replaces any existing PollErrLog.csv, so
                // each DomPoll instance starts the log from empty on its first record.
                this.logfile = new StreamWriter(FrmMain.SystemConfig.SmsVotePollDataPath + @"\PollErrLog.csv");
                this.logFileOpen = true;
            }
        }
        // ------------------- Public Methods ------------------- //

        internal void CloseLogFile()
        {
            if (this.logFileOpen)
                this.logfile.Close();
        }

        internal void WriteLogRecord(string errCode ,string message)
        {
            OpenLogFile();
            // Empties the shared buffer so text from an earlier description or stats call does not
            // leak into this record.
            description.Remove(0, description.Length);
            description.Append(errCode);
            description.Append(",");
            description.Append(message);
            // A record has the form errCode,message, TimeStamp:date,time, for example "Invalid
            // Score,3x, TimeStamp:" followed by the short date, a comma and the short time.
            description.Append(", TimeStamp:");
            description.Append(DateTime.Now.ToShortDateString());
            description.Append(","); // TimeStamp format for excel data type
            description.Append(DateTime.Now.ToShortTimeString());
            logfile.WriteLine(description.ToString());
            logfile.Flush(); // So that we can read it even when the log file is open
        }

        public void InitVoteCount(int pollId, int votes)
        {
            // Adds to the current count rather than replacing it: a poll holding 5 votes has 9
            // after InitVoteCount(id, 4). Undefined polls are ignored.
            if (PollInfo[pollId] == null)
            {
                return;
            }
            PollInfo[pollId].votes += votes;
        }

        /// <summary>
        /// Increment the vote count for this poll
        /// </summary>
        /// <param name="PollID"> the polls identification number (position in PollInfo Array) </param>
        /// <remarks>
        ///     Increment the count field of a PollInfo array element.
        /// </remarks>
        internal void IncrementVote (int pollID)
        {
            // Has no null check, so the poll must already exist, which IsPollOpenAndValidScore
            // confirms before it returns true.
            PollInfo[pollID].votes++;
        }

        /// <summary>
        /// Clear the vote count for this poll
        /// </summary>
        /// <param name="pollId"> the id of the poll </param>
        internal void ClearVoteCount (int pollId)
        {
            if (PollInfo[pollId]== null)
            {
                return;
            }
            PollInfo[pollId].votes=0;
        }

        /// <summary>
        /// Clear the vote count for all polls
        /// </summary>
        internal void ClearAllVoteCounts ()
        {

            // Loops over all ten slots and skips undefined ones, so their entries stay null.
            for (int i = 0; i < PollInfo.Length; i++ )
            {
                if (PollInfo[i] != null)
                {
                    PollInfo[i].votes = 0;
                }
            }
        }

        /// <summary>
        /// Get the number of votes of a given poll
        /// </summary>
        /// <param name="pollId"> the id of the poll </param>
        /// <returns> the poll vote count (0 if poll "null" ) </returns>
        internal int GetVoteCount (int pollId)
        {
            // An undefined poll reports 0 votes, the same as a defined poll with no votes.
            if (PollInfo[pollId] == null)
            {
                return 0;
            }
            return PollInfo[pollId].votes;
        }

        /// <summary>
        /// Tests whether a poll id serves an open poll and that the score is valid
        /// </summary>
        /// <param name="pollId"> the id of the poll </param>
        /// <param name="score">the score of the vote</param>
        /// <returns>a bool </returns>
        internal bool IsPollOpenAndValidScore (int pollID, char score, string message)
        {
            // The checks run in a fixed order (defined, then open, then score), so each rejected
            // message is logged once, with the first reason that applies.
            if (PollInfo[pollID] == null)
            {
                if (FrmMain.SystemConfig.LogBadVote)
                    WriteLogRecord("Poll not defined", message);
                return false;
            }
            if (PollInfo[pollID].pollOpen == false)
            {
                if (FrmMain.SystemConfig.LogBadVote)
                    WriteLogRecord("Poll not open", message);
                return false;
            }
            // The Regex is built lazily on first use from workingValidator, the bracketed form of
            // the user's rule, and cached on the Poll.
            if (PollInfo[pollID].scoreValidator == null)
            {
                PollInfo[pollID].scoreValidator = new Regex(PollInfo[pollID].workingValidator);
            }
            else
            {
                // Rebuilds the cached Regex when its pattern no longer equals workingValidator.
                // For example, after SetValidationRule changes the rule from "1-5" to "A-C", the
                // cached "[1-5]" is replaced by "[A-C]".
                if (PollInfo[pollID].workingValidator.CompareTo(PollInfo[pollID].scoreValidator.ToString()) != 0)
                {
                    PollInfo[pollID].scoreValidator = new Regex(PollInfo[pollID].workingValidator);
                }
            }
            // The score is matched as a one-character string against a character class. With rule
            // "1-5", the score '3' matches "[1-5]" and returns true, while '7' fails and is logged
            // as "Invalid Score".
            if (PollInfo[pollID].scoreValidator.IsMatch(Convert.ToString(score)))
            {
                return true;
            }
            else
            {
                if (FrmMain.SystemConfig.LogBadVote)
                    WriteLogRecord("Invalid Score", message);
                return false;
            }
        }

        internal string VoteStatus(int currentPollID)
        {
            if (PollInfo[currentPollID] == null)     // Not defined yet
            {
                return string.Empty;
            }
            // Four results are possible. An open poll with no votes shows its rule, such as "1-5".
            // An open poll with votes shows the count, such as "12". A closed poll with no votes
            // shows "Closed". A closed poll with votes shows the count with a C, such as "12C".
            if (PollInfo[currentPollID].pollOpen)
            {
                if (PollInfo[currentPollID].votes == 0) // Open empty
                {
                    return PollInfo[currentPollID].validatorString;
                }
                else   // Open not Empty
                {
                    return PollInfo[currentPollID].votes.ToString();
                }
            }
            else // Poll is Closed
            {
                if (PollInfo[currentPollID].votes == 0) // Closed empty
                {
                    return "Closed";
                }
                else                                       // Closed not empty
                {
                    return PollInfo[currentPollID].votes.ToString() + "C";
                }
            }
        }

        internal bool IsValidPollDataFormat (string smsMessage)
        {
            // "3" is rejected here. "3x" passes this check, and the score character is judged
            // later against the poll's rule.
            if (smsMessage.Length < 2) // Must be at least two chars (PollID|Score) long
            {
                if (FrmMain.SystemConfig.LogBadVote)
                    WriteLogRecord("SMS Msg < 2 Characters", smsMessage);
                return false;                     
            }
            // One leading digit gives ids 0–9, exactly the range of the ten-slot PollInfo array.
            // Text after the second character is not examined here.
            if ((smsMessage[0] < '0') || (smsMessage[0] > '9' ))
            {
                if (FrmMain.SystemConfig.LogBadVote)
                    WriteLogRecord("Poll ID Not numeric", smsMessage);
                return false;                    // PollId must be numeric
            }
            return true;
        }

        internal void IncrememtInvalidMessagesSent()
        {
            // Only counts; nothing in this class resets the total.
            this.invalidMessagesCount++;
        }

        internal int InvalidMessages
        {
            get { return invalidMessagesCount; }
        }


        internal string GetDescription(int PollID)
        {
            description.Remove(0, description.Length);
            description.Append(PollID.ToString());
            description.Append(": ");
            // An undefined poll yields just the id and separator, for example "4: ". A defined one
            // appends its description, as in "4: Best song".
            if (PollInfo[PollID] == null)
            {
                return description.ToString();
            }
            else
            {
                description.Append(PollInfo[PollID].description);
                return description.ToString();
            }
        }

        internal string GetPollValidatorTestString(int PollID)
        {
            // Undefined polls give an empty test string here, whereas GetValidationTestString
            // gives "123456789".
            if (PollInfo[PollID] == null)
            {
                return string.Empty;
            }
            else
            {
                return PollInfo[PollID].validatorTestString;
            }
        }

        internal void ChangePollStatus(int pollID)
        {
            if (PollInfo[pollID] != null)
            {
                // Flips open and closed, then saves at once, so the new state is written to the
                // XML document. Undefined polls are left alone and nothing is saved.
                PollInfo[pollID].pollOpen = !PollInfo[pollID].pollOpen;
                SavePollConfig();
            }
        }

        // Description
        internal string GetVoteDescription(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                // These getters return fixed defaults for an undefined poll: "Poll Name", open,
                // "123456789", anonymous and last-vote-wins. A newly created Poll starts closed
                // and in multivote mode, so the values shown change once a setter creates the
                // poll.
                return "Poll Name";
            }
            else
            {
                return PollInfo[pollId].description;
            }
        }
        internal void SetVoteDescription(int pollId, string value)
        {
            if (PollInfo[pollId] == null)
            {
                // Each setter creates the Poll on first use, so a poll comes into existence
                // through any field the caller sets. None of the setters save; that happens in
                // SavePollConfig.
                PollInfo[pollId] = new Poll();
            }
            PollInfo[pollId].description = value;
        }

        // PollOpen
        internal bool GetPollOpened(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return true;
            }
            else
            {
                return PollInfo[pollId].pollOpen;
            }
        }
        internal void SetPollOpened(int pollId, bool value)
        {
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            PollInfo[pollId].pollOpen = value;
        }

        // ValidationRule
        internal string GetValidationRule(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return null;
            }
            else
            {
                return PollInfo[pollId].validatorString;
            }
        }
        internal void SetValidationRule(int pollId, string value)
        {
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            PollInfo[pollId].validatorString = value;
            // Builds the character-class pattern from the user's rule: "1-5" becomes "[1-5]".
            // IsPollOpenAndValidScore notices the changed text and rebuilds its cached Regex.
            PollInfo[pollId].workingValidator = "[" + value + "]"; // done here once rather than in the SMS processor for each poll record
        }

        // ValidationTestString
        internal string GetValidationTestString(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return "123456789";
            }
            else
            {
                return PollInfo[pollId].validatorTestString;
            }
        }
        internal void SetValidationTestString(int pollId, string value)
        {
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            PollInfo[pollId].validatorTestString = value;
        }
        
        // Anonymous
        internal bool GetAnonymous(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return true;
            }
            else
            {
                return PollInfo[pollId].anonymous;
            }
        }        
        internal void SetAnonymous(int pollId, bool value)
        {            
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            PollInfo[pollId].anonymous = value;
        }

        // FirstVoteWins
        internal bool GetFirstVoteWins(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return false;
            }
            else
            {
                // Reports true only when the mode is exactly firstVoteWins, so at most one of the
                // three mode getters is true for a defined poll.
                return PollInfo[pollId].recordMode == Poll.RecordMode.firstVoteWins ? true : false;
            }
        }        
        internal void SetFirstVoteWins(int pollId, bool value)
        {
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            // Passing false leaves the mode unchanged, so the mode changes only through a setter
            // called with true. The same holds for SetLastVoteWins and SetMultiVote.
            if (value)
            {                
                PollInfo[pollId].recordMode = Poll.RecordMode.firstVoteWins;
            }
        }


        // LastVoteWins
        internal bool GetLastVoteWins(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return true;
            }
            else
            {
                return PollInfo[pollId].recordMode == Poll.RecordMode.lastVoteWins ? true : false;
            }
        }
        internal void SetLastVoteWins(int pollId, bool value)
        {
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            if (value)
            { 
                PollInfo[pollId].recordMode = Poll.RecordMode.lastVoteWins; 
            }
        }


        // MutiVote
        internal bool GetMultiVote(int pollId)
        {
            if (PollInfo[pollId] == null)
            {
                return false;
            }
            else
            {
                return PollInfo[pollId].recordMode == Poll.RecordMode.multivote ? true : false;
            }
        }
        internal void SetMultiVote(int pollId, bool value)
        {
            if (PollInfo[pollId] == null)
            {
                PollInfo[pollId] = new Poll();
            }
            if (value)
            {
                PollInfo[pollId].recordMode = Poll.RecordMode.multivote;
            }
        }

        internal string GetPollStats(int PollID)
        {
            if ((PollInfo[PollID] == null))
            {
                return string.Empty;
            }
            description.Remove(0, description.Length);
            description.Append(PollInfo[PollID].pollOpen == true ? "O" : "C");
            description.Append(PollInfo[PollID].recordMode.ToString().Substring(0, 1).ToUpper());
            description.Append(PollInfo[PollID].anonymous == true ? "A" : "I");
            return description.ToString();
        }
 
         
        internal void DeletePoll(int pollId)
        {
            // Frees the slot and saves at once, so the poll disappears from the XML document as
            // well.
            this.PollInfo[pollId] = null;
            SavePollConfig();
        }

        /// <summary>
        ///  Load the current poll database.
        /// </summary>
        internal void LoadPollConfig()
        {
            int nPollId = 0;

            // Reads each stored item once. An item whose PollId repeats an earlier one replaces
            // it, because a new Poll is assigned to that slot.
            for (int pi = 0; pi < this.ItemCount; pi++)
            {
                // A missing PollId is read through the default "0" and loads into slot 0. Ids
                // outside 0–9 throw IndexOutOfRangeException when the slot is assigned.
                nPollId = int.Parse(GetAttributeValue(pi, "PollId", "0"));
                PollInfo[nPollId] = new Poll();

                PollInfo[nPollId].description =
                    GetAttributeValue(pi, "Desc", PollInfo[nPollId].description);
                PollInfo[nPollId].pollOpen =
                    GetAttributeValue(pi, "Open", PollInfo[nPollId].pollOpen);
                // The mode is stored as its enum number: 0 for firstVoteWins, 1 for lastVoteWins,
                // 2 for multivote. It is cast back here, and the new Poll's multivote value is the
                // number passed as the default.
                PollInfo[nPollId].recordMode = 
                    (Poll.RecordMode)Convert.ToInt32(GetAttributeValue(pi, "RecMode", 
                        ((int)PollInfo[nPollId].recordMode).ToString()));
                PollInfo[nPollId].anonymous =
                    GetAttributeValue(pi, "Anon", PollInfo[nPollId].anonymous);
                PollInfo[nPollId].validatorString =
                    GetAttributeValue(pi, "Validator", PollInfo[nPollId].validatorString);
                // Rebuilt here because workingValidator is not stored. Loaded votes start at 0 for
                // the same reason.
                PollInfo[nPollId].workingValidator = "[" + PollInfo[nPollId].validatorString + "]";
                PollInfo[nPollId].validatorTestString =
                    GetAttributeValue(pi, "ValidatorTest", PollInfo[nPollId].validatorTestString);
                
            }
        }

        /// <summary>
        ///  Save the poll database.
        /// </summary>
        public void SavePollConfig()
        {
            // Rebuilds the document from the array. Each defined poll becomes one Poll node with
            // its id, and undefined slots and vote counts are not written.
            Clear();
            XmlElement xe;
            for (int pi = 0; pi < PollInfo.Length; pi++)
            {
                if (PollInfo[pi] != null)
                {
                    xe = (XmlElement)NewNode("Poll");
                    AppendAttribute(xe, "PollId", pi.ToString());
                    AppendAttribute(xe, "Desc", PollInfo[pi].description);
                    AppendAttribute(xe, "Open", PollInfo[pi].pollOpen.ToString());
                    AppendAttribute(xe, "RecMode", ((int)PollInfo[pi].recordMode).ToString());
                    AppendAttribute(xe, "Anon", PollInfo[pi].anonymous.ToString());
                    AppendAttribute(xe, "Validator", PollInfo[pi].validatorString);
                    // Refreshes the bracketed pattern while saving, so it stays in step with
                    // validatorString even if that field was changed directly.
                    PollInfo[pi].workingValidator = "[" + PollInfo[pi].validatorString + "]";
                    AppendAttribute(xe, "ValidatorTest", PollInfo[pi].validatorTestString);
                }
            }
            Save();
       }

    }
}
