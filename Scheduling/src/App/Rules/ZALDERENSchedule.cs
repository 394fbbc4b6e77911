/*
 * Turns expression text into tokens that carry line and column positions, holds schedule input
 * lists in a plain model, and applies requested employee-task assignments to a solution. The lexer
 * keeps a start index and a cursor: Tokenize resets them, then calls ScanToken until the text is
 * used up, and each token's lexeme is the slice between the two. ShiftAssigner collects requests
 * and then places them in two passes. First, requests that carry a shift key are grouped per
 * employee and key and placed as whole shifts. Then keyless requests are placed one task at a
 * time, and the solution is evaluated once at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Scheduling;
using Candidates;

namespace App.Rules
{
    /// <summary>
    /// Reads the text one character at a time with at most two characters of lookahead, and stops
    /// with an exception at the first character it cannot classify.
    /// </summary>
    internal class ExpressionLexer
    {
        /// <summary>
        /// start is the index of the first character of the token being scanned; end is the cursor,
        /// one past the last character consumed.
        /// </summary>
        private string source;
        private int start;
        private int end;
        /// <summary>
        /// Index where the current line begins; CurrentColumn measures from it, so it must move
        /// whenever the line counter moves.
        /// </summary>
        private int lineBeginningPos;
        private List<Token> tokens = new List<Token>();
        /// <summary>
        /// Shared by every instance and filled once by the static constructor; only the exact
        /// lowercase words true and false are mapped, since the default comparer is case-sensitive.
        /// </summary>
        private static Dictionary<string, SlotKind> keywords;

        static ExpressionLexer() { keywords = new Dictionary<string, SlotKind>() { { "true", SlotKind.Slot24 }, { "false", SlotKind.Slot23 } }; }

        private int line = 1;

        internal ExpressionLexer() { }

        /// <summary>
        /// Resets every field first, so one instance can be reused and each call returns a fresh
        /// list; bad input throws instead of returning a partial list.
        /// </summary>
        internal List<Token> Tokenize(string text)
        {
            source = text;
            tokens = new List<Token>();
            start = 0;
            end = 0;
            line = 1;
            lineBeginningPos = 0;

            while (!IsAtEnd()) // first do the lexer that finds all tokens
            {
                // Marks where the next token begins before ScanToken consumes it; AddToken later
                // slices from start to end to get the lexeme.
                start = end;
                ScanToken();
            }

            // The closing token has an empty lexeme, a null literal, and the position reached at
            // the end of the text.
            tokens.Add(new Token(SlotKind.Slot25, "", null, new TextPosition(CurrentLine(), CurrentColumn()))); // this creates an EOF token and adds it to the token list

            return tokens;
        }

        private void ScanToken()
        {
            // Consumes one character; two-character operators take their second character through
            // Match, so a lone operator consumes only one.
            char c = Advance();
            switch (c)
            {
                case '(':
                    AddToken(SlotKind.Slot00);
                    break;
                case ')':
                    AddToken(SlotKind.Slot01);
                    break;
                case '[':
                    AddToken(SlotKind.Slot02);
                    break;
                case ']':
                    AddToken(SlotKind.Slot03);
                    break;
                case ',':
                    AddToken(SlotKind.Slot04);
                    break;
                case '.':
                    // A dot has three outcomes: a second dot makes Slot19, a following digit
                    // starts a number such as ".5", and anything else is an error.
                    if (Match('.'))
                    {
                        AddToken(SlotKind.Slot19);
                        break;
                    }
                    if (this.IsDigit(Peek()))
                    {
                        this.Number();
                        break;
                    }
                    Error("Unexpected character.", this.CurrentLine(), this.CurrentColumn());
                    break;
                case '-':
                    AddToken(SlotKind.Slot05);
                    break;
                case '+':
                    AddToken(SlotKind.Slot06);
                    break;
                case '*':
                    AddToken(SlotKind.Slot08);
                    break;
                case '/':
                    AddToken(SlotKind.Slot07);
                    break;
                case '!':
                    // Match consumes the '=' only when it is next, so "!=" becomes one Slot10
                    // token with lexeme "!=" while "!x" gives Slot09 and then an identifier.
                    AddToken(Match('=') ? SlotKind.Slot10 : SlotKind.Slot09);
                    break;
                case '=':
                    AddToken(Match('=') ? SlotKind.Slot12 : SlotKind.Slot11);
                    break;
                case '<':
                    AddToken(Match('=') ? SlotKind.Slot16 : SlotKind.Slot15);
                    break;
                case '>':
                    AddToken(Match('=') ? SlotKind.Slot14 : SlotKind.Slot13);
                    break;
                case '&':
                    // Only doubled ampersands and bars are tokens; a single '&' or '|' throws.
                    if (Match('&'))
                    {
                        AddToken(SlotKind.Slot17);
                        break;
                    }
                    Error("Unexpected character.", this.CurrentLine(), this.CurrentColumn());
                    break;
                case '|':
                    if (Match('|'))
                    {
                        AddToken(SlotKind.Slot18);
                        break;
                    }
                    Error("Unexpected character.", this.CurrentLine(), this.CurrentColumn());
                    break;
                case '\n':
                    NewLine();
                    break;
                case '"':
                    StringLiteral();
                    break;
                case '\t':
                case '\r':
                case ' ':
                    // ignore whitespace characters
                    break;
                default:
                    // Digits are tested before letters, so "3abc" lexes as the number "3" followed
                    // by the identifier "abc".
                    if (this.IsDigit(c))
                    {
                        this.Number();
                        break;
                    }
                    if (this.IsAlpha(c))
                    {
                        this.Identifier();
                        break;
                    }
                    // By this point end is past the bad character, so the reported column is that
                    // character's 1-based column.
                    Error("Unexpected character.", this.CurrentLine(), this.CurrentColumn());
                    break;
            } // end switch
        } // end ScanToken()

        /// <summary>
        /// Increments the line number for a newline character parsed
        /// </summary>
        private void NewLine() 
        { 
            // Runs after the newline has been consumed, so lineBeginningPos becomes the index just
            // after it. For "x\ncd", the "cd" token ends at end 4 with lineBeginningPos 2, giving
            // column 2.
            line++;

            // capture position at the beginning of a new line
            // used to calculate the source position of tokens
            lineBeginningPos = end; 
        }

        /// <summary>
        /// Called after a token is consumed, so this is the 1-based column of the token's last
        /// character; for "ab" at the start of the text it is 2.
        /// </summary>
        private int CurrentColumn()
        {
            return end - lineBeginningPos;
        }

        private int CurrentLine() { return line; }

        private void Identifier()
        {
            // Letters, digits and underscores continue an identifier; IsAlpha is ASCII only, so
            // other letters end it.
            while (IsAlphaNumeric(Peek()))
            {
                Advance();
            }
            string str = source.Substring(this.start, this.end - this.start);
            // The keyword table decides the kind; any other word becomes Slot20 with a null
            // literal.
            if (keywords.TryGetValue(str, out SlotKind grammarSymbol))
            {
                AddToken(grammarSymbol);
                return;
            }
            AddToken(SlotKind.Slot20);
            return;
        }

        private void Number()
        {
            // flag is true when the number began with a dot, so no second fractional part is read.
            // Trace: "1.2.3" gives "1.2" and then ".3".
            bool flag = source[start] == '.';
            while (this.IsDigit(Peek()))
            {
                Advance();
            }
            
            // The fraction is taken only when the dot is not followed by another dot. "1..5"
            // therefore yields "1", "..", "5", while "1." consumes the dot and yields "1.".
            if (!flag && Peek() == '.' && PeekNext() != '.')
            {
                flag = true;
                Advance();
                while (this.IsDigit(Peek()))
                {
                    Advance();
                }
            }
            // The literal is the same text as the lexeme; nothing here converts it to a numeric
            // value.
            AddToken(SlotKind.Slot22, source.Substring(this.start, this.end - this.start));
        }

        private void StringLiteral()
        {
            // There are no escape sequences; the next double quote always ends the string, and
            // newlines inside it are allowed.
            while (Peek() != '"' && !IsAtEnd())
            {
                if (Peek() == '\n')
                {
                    // NewLine runs while the newline is still unread, so lineBeginningPos takes
                    // the newline's own index here.
                    NewLine();
                }
                Advance();
            }
            if (IsAtEnd())
            {
                Error("String is not terminated.", CurrentLine(), CurrentColumn());
                return;
            }
            Advance();
            // Drops the quotes from the literal while the lexeme keeps them: for "\"ab\"" start is
            // 0 and end is 4, so Substring(1, 2) gives ab.
            string value = source.Substring(start + 1, end - start - 2);
            AddToken(SlotKind.Slot21, value);
            return;
        }

        private void Error(string errMsg, int line, int pos)
        {
            // Always throws, so the break and return statements that follow each call are never
            // reached.
            throw new InvalidOperationException("Error: " + errMsg + " [line " + line + " pos " + pos + "]");
        }

        private bool Match(char expected)
        {
            // Consumes the expected character only when it is next; at the end of the text it
            // reports no match and changes nothing.
            if (IsAtEnd())
            {
                return false;
            }
            if (source[end] != expected)
            {
                return false;
            }
            end++;
            return true;
        }

        private char Peek()
        {
            if (IsAtEnd())
            {
                // '\0' falls outside every character class tested by the loops, so scanning loops
                // stop at the end of the text.
                return '\0';
            }
            return source[end];
        }

        private char PeekNext()
        {
            // Looks two characters ahead; Number needs this to tell a fraction dot from the start
            // of "..".
            if (end + 1 >= source.Length)
            {
                return '\0';
            }
            return source[(end + 1)];
        }

        private bool IsAlpha(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
        }
        private bool IsAlphaNumeric(char c)
        {
            return IsAlpha(c) || IsDigit(c);
        }

        private bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private bool IsAtEnd()
        {
            return end >= source.Length;
        }
        private char Advance()
        {
            return source[end++];
        }
        private void AddToken(SlotKind syntax)
        {
            AddToken(syntax, null);
        }
        private void AddToken(SlotKind syntax, string literal)
        {
            // Lexeme spans start to end; the position recorded is the line and column where the
            // token ends.
            string lexeme = source.Substring(start, end - start);
            tokens.Add(new Token(syntax, lexeme, literal, new TextPosition(CurrentLine(), CurrentColumn())));
        }
    }

    /// <summary>
    /// Plain holder of input lists; each list starts empty so callers can add to it without null
    /// checks, Title comes from the constructor, and Options stays null until someone sets it.
    /// </summary>
    internal class ScheduleModel
    {
        internal List<WorkloadRule> Availabilities = new List<WorkloadRule>();
        internal List<RestPeriodConstraint> TaskTemplates = new List<RestPeriodConstraint>();
        internal List<DayOff> DaysOff = new List<DayOff>();
        internal List<TimeConstraintInput> HardConstraints = new List<TimeConstraintInput>();
        internal List<TimeConstraintInput> SoftConstraints = new List<TimeConstraintInput>();
        internal List<ManualAssignment> ManualAssignments = new List<ManualAssignment>();
        internal List<Qualification> Qualifications = new List<Qualification>();
        internal List<LengthConstraint> Skills = new List<LengthConstraint>();
        internal List<WeekendRule> Locations = new List<WeekendRule>();
        internal List<SequenceConstraint> TaskGroups = new List<SequenceConstraint>();
        internal List<MinRestTimeMultiPeriodParams> Notes = new List<MinRestTimeMultiPeriodParams>();
        internal MinRestTimeConstraint Options;
        internal string Title = "";
        internal string Description = "";
        internal bool Strict;
        internal bool Locked;
        internal List<SequenceConstraint> PinnedGroups = new List<SequenceConstraint>();
        internal List<SortedIndexKey> Comments = new List<SortedIndexKey>();

        internal ScheduleModel(string title) { Title = title; }
    }

    // ------------------------------------------------------

    internal class ShiftAssigner
    {
        /// <summary>
        /// Set from the constructor's fileName argument and exposed read-only through Name.
        /// </summary>
        private string name;
        /// <summary>
        /// Requests are kept in the order AddRequest received them; both passes of Assign walk them
        /// in that order.
        /// </summary>
        private List<AssignmentRequest> requests;
        internal ShiftAssigner(string fileName) { name = fileName; requests = new List<AssignmentRequest>(); }
        internal string Name { get { return name; } }
        internal void AddRequest(AssignmentRequest request) { requests.Add(request); }
        internal void Assign(ScheduleSolution solution)
        {

            // Groups keyed requests by employee and shift key; the value repeats the employee so
            // the second loop can take it from the value alone.
            Dictionary<(Employee, string), (Employee employee, List<TimeBlock> dateTasks)> dateMap = new Dictionary<(Employee, string), (Employee, List<TimeBlock>)>();
            foreach (AssignmentRequest request in this.requests)
            {
                string date = request.ShiftKey;
                // Keyless requests wait for the second pass, which runs only after every keyed
                // group has been placed.
                if (date == null)
                {
                    continue;
                }
                // An unknown employee or task is logged and that request is skipped; it does not
                // stop the other requests.
                Employee employee = solution.FindEmployee(request.EmployeeId);
                if (employee == null)
                {
                    Log.Write("Warning: Unable to assign shift. Unknown EmployeeID: " + request.EmployeeId + ".");
                    continue;
                }
                string taskId = request.TaskId;
                TimeBlock task = solution.Problem.FindTask(taskId);
                if (task == null)
                {
                    // If someone solution tries to assign a task that doesn't exist, just throw
                    // it out; the input was constructed wrong
                    Log.Write("Warning: Unable to assign unknown Task ID: " + taskId + ".");
                    continue;
                }
                // Grouping is by employee and shift key; later requests for the same employee
                // and key only add their tasks.
                if (dateMap.TryGetValue((employee, date), out var dateInfo))
                {
                    // Contains keeps a task from entering its group twice when the same request is
                    // repeated.
                    if (!dateInfo.Item2.Contains(task))
                    {
                        dateInfo.Item2.Add(task);
                    }
                }
                else
                {
                    dateMap.Add((employee, date), (employee, new List<TimeBlock> { task }));
                }
            }
            foreach (KeyValuePair<(Employee, string), (Employee employee, List<TimeBlock> dateTasks)> value in dateMap)
            {
                // make starts at DayCount and drops to the smallest day among the unassigned
                // tasks; for pending tasks on days 3 and 5 it ends at 3.
                int make = solution.Problem.DayCount;
                string date = value.Key.Item2;
                (Employee employee, List<TimeBlock> dateTasks) = value.Value;
                Employee atom = employee;
                List<TimeBlock> pendingTasks = new List<TimeBlock>(); // tasks of this shift that are not assigned yet

                foreach (TimeBlock task in dateTasks)
                {
                    int taskDay = task.Index;
                    // A task that is already assigned stays where it is; the warning goes to the
                    // console, not the log, and only when another employee holds the task.
                    if (solution.IsAssigned(task.Rank)) // the task is already assigned
                    {
                        if (solution.EmployeeForTask(task) != atom)
                        {
                            Console.WriteLine("Warning: Task already assigned to another person at MAssign");
                        }
                    }
                    else
                    {
                        pendingTasks.Add(task);
                        if (taskDay < make)
                        {
                            make = taskDay;
                        }
                    }
                } 


                // When every task in the group is already assigned, nothing is done for that
                // group.
                if (pendingTasks.Count != 0)
                {


                    // With no shift under this key, a new chain on day make gets the tasks in
                    // sorted order and is placed whole; if it fails the horizon or hard-constraint
                    // check, none of its tasks are assigned.
                    TaskChain shift = atom.FindShift(date);
                    if (shift == null)
                    {
                        shift = new TaskChain(make, date);
                        foreach (TimeBlock pendingTask in pendingTasks)
                        {
                            shift.InsertSorted(pendingTask);
                        }
                        AssignShift(atom, shift);
                        continue;
                    }
                    

                    foreach (TimeBlock pendingTask in pendingTasks)
                    {
                        // Tasks dated before the existing shift's day are rejected; tasks on that
                        // day or later are passed to AssignTask one at a time.
                        if (pendingTask.Index < shift.Index)
                        {
                            Log.Write("Warning: Unable to add task " + pendingTask.Name + " to shift " + shift.Label + " because the task's day and the shift's day do not match");
                            continue;
                        }
                        AssignTask(atom, shift, pendingTask);
                    }


                    
                }
            }
            foreach (AssignmentRequest request in this.requests)
            {
                if (request.ShiftKey != null)
                {
                    continue;
                }
                Employee employee = solution.FindEmployee(request.EmployeeId);
                if (employee == null)
                {
                    Log.Write("Warning: Unable to assign task. Unknown EmployeeID: " + request.EmployeeId + ".");
                    continue;
                }
                string taskId = request.TaskId;
                TimeBlock task = solution.Problem.FindTask(taskId);
                if (task == null)
                {
                    // If someone solution tries to assign a task that doesn't exist, just throw
                    // it out; the input was constructed wrong
                    Log.Write("Warning: Unable to assign unknown Task ID: " + taskId + ".");
                    continue;
                }

                if (solution.IsAssigned(task.Rank))
                {
                    if (solution.EmployeeForTask(task) != employee)
                    {
                        Console.WriteLine("Warning: Task already assigned to another person at MAssign");
                    }
                }
                else
                {

                    TaskChain shift;
                    // DayChains is indexed by the task's day; the first chain on that day receives
                    // the task, and only a day with no chain gets a new chain whose key is null.
                    if (employee.DayChains[task.Index].Count > 0)
                    {
                        // The employee already has a shift on this day, so the task goes into it.
                        shift = employee.DayChains[task.Index][0];
                        AssignTask(employee, shift, task);
                    }
                    else
                    {
                        shift = new TaskChain(task.Index, null);
                        shift.InsertSorted(task);
                        AssignShift(employee, shift);
                    }
                }
            }
            // Runs once after both passes, whether or not any assignment succeeded.
            solution.Evaluate();
        }
        /// <summary>
        /// Checks the day against the horizon before asking the employee about hard constraints;
        /// reasons collects the explanations that go into the warning. Callers in Assign ignore the
        /// result.
        /// </summary>
        private static bool AssignShift(Employee employee, TaskChain shift)
        {
            ScheduleSolution solution = employee.Solution;
            StringBuilder reasons;
            if (!solution.Problem.IsValidDay(shift.Index))
            {
                string localDate = solution.Problem.GetDate(shift.Index).ToString("yyyy-MM-dd");
                Log.Write("Warning: Unable to assign shift containing tasks " + FormatTaskIds(shift) + ". The shift's date : '" + localDate + "' is outside of the scheduling horizon.");
                return false;
            }
            reasons = new StringBuilder();
            if (!employee.CanAssignShift(shift, reasons))
            {
                string localDate = solution.Problem.GetDate(shift.Index).ToString("yyyy-MM-dd");
                Log.Write("Warning: Unable to assign shift (task " + FormatTaskIds(shift) + ") on " + localDate + " to employee " + employee.Definition.Name + " because it would break one or more hard constraints [" + reasons.ToString() + "].");
                return false;
            }
            // The employee decides where in its order the new shift is inserted, based on the
            // shift's day.
            solution.InsertShiftAt(employee, shift, employee.GetInsertIndex(shift.Index));
            return true;

        }

        private static bool AssignTask(Employee employee, TaskChain shift, TimeBlock task)
        {
            ScheduleSolution solution = employee.Solution;
            // The per-task check runs before the hard-constraint check, and each failure logs its
            // own message.
            if (!employee.CanTakeTask(task))
            {
                Log.Write("Warning: Unable to assign task ID=(" + task.Name + ") to employee " + employee.Definition.Name + " because it breaks a NoTask or NotTask constraint.");
                return false;
            }
            StringBuilder reasons = new StringBuilder();
            if (!employee.CanAssignTask(shift, task, reasons))
            {
                // The reported date comes from the shift's day when a shift is given, and from the
                // task's own day otherwise.
                string localDate = solution.Problem.GetDate(shift != null ? shift.Index : task.Index).ToString("yyyy-MM-dd");
                Log.Write("Warning: Unable to assign task ID=(" + task.Name + ") to employee " + employee.Definition.Name + " on " + localDate + " because it would break one or more hard constraints [" + reasons.ToString() + "].");
                return false;
            }
            solution.AppendTask(employee, shift, task);
            return true;
        }
        private static string FormatTaskIds(TaskChain shift)
        {
            // The prefix is "IDs=" for more than one task and "ID=" otherwise; task names are
            // quoted and joined by commas, so two tasks A and B give IDs='A', 'B'.
            StringBuilder text = shift.Count > 1 ? new StringBuilder("IDs=") : new StringBuilder("ID=");
            NORRELIX.ScheduleSolver.Core.Node<TimeBlock> node = shift.FirstNode;
            while (node != null)
            {
                TimeBlock task = node.Item;
                text.Append("'" + task.Name + "'");
                node = node.Next;
                if (node != null)
                {
                    text.Append(", ");
                }
            }
            return text.ToString();
        }
    }

    // ------------------------------------------------------
    internal class AssignmentRequest
    {
        internal string EmployeeId;
        internal string TaskId;
        /// <summary>
        /// A null ShiftKey sends the request to the keyless pass, where it joins the first chain on
        /// the task's day.
        /// </summary>
        internal string ShiftKey;
        internal AssignmentRequest(string empId, string taskId, string date) { EmployeeId = empId; TaskId = taskId; ShiftKey = date; }
    }

    internal class TaskPlacement
    {
        internal ModelContext Scope;
        internal TimeBlock Task;
        internal string Reference;

        /// <summary>
        /// Stores the date argument as Reference without checking it.
        /// </summary>
        internal TaskPlacement(ModelContext context, TimeBlock task, string date)
        {
            Scope = context; Task = task; Reference = date;
        }
    }

    internal class ScheduleWindow
    {
        internal ModelContext Roster;
        internal DateTime Start;
        internal DateTime End;

        /// <summary>
        /// Stores the two dates without checking their order.
        /// </summary>
        internal ScheduleWindow(ModelContext roster, DateTime startDate, DateTime endDate)
        {
            Roster = roster; Start = startDate; End = endDate;
        }
    }
} // end namespace App.Rules
