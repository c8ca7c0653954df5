/*
 * Holds one poll's settings and its running vote count: open flag, description, the user's rule
 * and its bracketed form, test text, mode and a cached Regex. A new poll defaults to multivote and
 * anonymous.
 */
using System.Text.RegularExpressions;

namespace SmsVoter
{
    class Poll
    {
         internal enum RecordMode 
         { 
             firstVoteWins, 
             lastVoteWins, 
             multivote 
         }; 
    
         internal int votes; 
         internal bool pollOpen;  
         internal string description;
         internal string validatorString; // Validation string entered by user
         internal string workingValidator; // Validation string UI value with [] added
         internal string validatorTestString;
         internal RecordMode recordMode = RecordMode.multivote;
         internal bool anonymous = true;
         internal Regex scoreValidator;
    }
}
