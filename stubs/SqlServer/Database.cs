// Stand-in for Microsoft SQL Server (with Program.cs): the in-memory database and the subset of
// Transact-SQL that ConvertToUnicodeDB sends, its seed script and a check need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// An error as SQL Server reports it
    /// </summary>
    class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string format, params object[] args) : base(string.Format(format, args))
        {
            Number = number;
        }
    }

    class Column
    {
        public string Name, Type, Default;
        public int Size;
        public bool Nullable = true, Identity;

        public Column Clone()
        {
            return (Column)MemberwiseClone();
        }
    }

    class Index
    {
        public string Name;
        public List<string> Columns;
        public bool Unique, Primary;
    }

    class Table
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<List<string>> Rows = new List<List<string>>();
        public List<Index> Indexes = new List<Index>();
        public int NextIdentity = 1;

        public Table Clone()
        {
            Table t = (Table)MemberwiseClone();
            t.Columns = Columns.Select(c => c.Clone()).ToList();
            t.Rows = Rows.Select(r => new List<string>(r)).ToList();
            t.Indexes = Indexes.Select(i => new Index { Name = i.Name, Columns = new List<string>(i.Columns), Unique = i.Unique, Primary = i.Primary }).ToList();
            return t;
        }

        public int Col(string name)
        {
            int i = Columns.FindIndex(c => Database.Same(c.Name, name));
            if (i < 0)
                throw new SqlError(207, "Invalid column name '{0}'.", name);
            return i;
        }
    }

    /// <summary>
    /// A column of one of the statement's tables, or a constant when Table is -1, or the list of an IN
    /// </summary>
    class Operand
    {
        public int Table = -1, Column;
        public string Value;
        public List<string> Values;

        public string Get(List<string>[] rows)
        {
            return Table < 0 ? Value : rows[Table][Column];
        }
    }

    /// <summary>
    /// What one statement gives back: a result set when Names is set, and a row count when Count is 0 or more
    /// </summary>
    class Result
    {
        public List<string> Names;
        public List<List<string>> Rows = new List<List<string>>();
        public int Count = -1;
    }

    /// <summary>
    /// A connection's transaction: the tables as they were before it first changed them
    /// </summary>
    class Session
    {
        public int TranCount;
        public Dictionary<string, Table> Saved = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
    }

    class Token
    {
        public char Kind;   // w word, i quoted identifier, s string, n number, v @variable, p punctuation
        public string Text;
    }

    class Database
    {
        /// <summary>
        /// Names compare as SQL Server's default collation does, without case
        /// </summary>
        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        SortedDictionary<string, Table> tables = new SortedDictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        List<Token> tok;
        int pos;
        Session session;
        Dictionary<string, string> parameters;

        static List<Token> Tokenize(string sql)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'')
                    c = sql[++i];
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    StringBuilder text = new StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= sql.Length)
                            throw new SqlError(105, "Unclosed quotation mark after the character string '{0}'.", text);
                        if (sql[i] == close)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == close)
                                i++;
                            else
                                break;
                        }
                        text.Append(sql[i]);
                    }
                    i++;
                    list.Add(new Token { Kind = c == '\'' ? 's' : 'i', Text = text.ToString() });
                    continue;
                }
                if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                        i++;
                    list.Add(new Token { Kind = c == '@' ? 'v' : char.IsDigit(c) ? 'n' : 'w', Text = sql.Substring(start, i - start) });
                    continue;
                }
                list.Add(new Token { Kind = 'p', Text = c.ToString() });
                i++;
            }
            return list;
        }

        /// <summary>
        /// The parts of a name given as a string, such as '[T].[c]'
        /// </summary>
        static List<string> Parts(string name)
        {
            return Tokenize(name).Where(x => x.Kind != 'p').Select(x => x.Text).ToList();
        }

        Token Peek
        {
            get { return pos < tok.Count ? tok[pos] : null; }
        }

        bool Is(string word)
        {
            return Peek != null && Peek.Kind != 's' && Peek.Kind != 'i' && Same(Peek.Text, word);
        }

        bool Accept(string word)
        {
            if (!Is(word))
                return false;
            pos++;
            return true;
        }

        SqlError Syntax()
        {
            return Peek == null ? new SqlError(102, "Incorrect syntax near the end of the statement.") : new SqlError(102, "Incorrect syntax near '{0}'.", Peek.Text);
        }

        void Expect(string word)
        {
            if (!Accept(word))
                throw Syntax();
        }

        string Name()
        {
            if (Peek == null || (Peek.Kind != 'w' && Peek.Kind != 'i'))
                throw Syntax();
            return tok[pos++].Text;
        }

        /// <summary>
        /// A name with its qualifiers, such as [dbo].[T] or T.c
        /// </summary>
        List<string> Dotted()
        {
            List<string> parts = new List<string> { Name() };
            while (Accept("."))
                parts.Add(Name());
            return parts;
        }

        List<string> NameList()
        {
            Expect("(");
            List<string> names = new List<string>();
            do
                names.Add(Name());
            while (Accept(","));
            Expect(")");
            return names;
        }

        /// <summary>
        /// A constant: string, number, NULL or a parameter
        /// </summary>
        string Literal()
        {
            Token t = Peek;
            if (Accept("NULL"))
                return null;
            if (t == null || (t.Kind != 's' && t.Kind != 'n' && t.Kind != 'v'))
                throw Syntax();
            pos++;
            if (t.Kind != 'v')
                return t.Text;
            string value;
            if (parameters == null || !parameters.TryGetValue(t.Text, out value))
                throw new SqlError(137, "Must declare the scalar variable \"{0}\".", t.Text);
            return value;
        }

        Table GetTable(List<string> name)
        {
            Table t;
            // Only the last part of the name is looked up, so a wrong schema still finds the
            // table, where SQL Server would fail.
            if (name.Count == 2 && Same(name[0], "sys") && Same(name[1], "objects"))
                return Objects();
            if (!tables.TryGetValue(name[name.Count - 1], out t))
                throw new SqlError(208, "Invalid object name '{0}'.", string.Join(".", name));
            return t;
        }

        /// <summary>
        /// sys.objects as far as it is read here: each column default, as an object of type D of its table
        /// </summary>
        Table Objects()
        {
            // Unlike SQL Server, defaults are named DF_table_column and parent_object_id holds the
            // table's name, not its integer id.
            Table view = new Table { Name = "objects" };
            foreach (string column in new[] { "name", "parent_object_id", "type" })
                view.Columns.Add(new Column { Name = column, Type = "nvarchar", Size = 128 });
            foreach (Table t in tables.Values)
                foreach (Column c in t.Columns.Where(c => c.Default != null))
                    view.Rows.Add(new List<string> { "DF_" + t.Name + "_" + c.Name, t.Name, "D" });
            return view;
        }

        /// <summary>
        /// Keep the table as it is now, to be put back by a rollback of the open transaction
        /// </summary>
        void Save(string name)
        {
            if (session.TranCount == 0 || session.Saved.ContainsKey(name))
                return;
            Table t;
            session.Saved[name] = tables.TryGetValue(name, out t) ? t.Clone() : null;
        }

        public void Rollback(Session s)
        {
            foreach (KeyValuePair<string, Table> item in s.Saved)
            {
                tables.Remove(item.Key);
                if (item.Value != null)
                    tables[item.Key] = item.Value;
            }
            s.Saved.Clear();
            s.TranCount = 0;
        }

        /// <summary>
        /// Run a batch; on an error the results before it are in the error's Data["results"]
        /// </summary>
        public List<Result> Execute(Session s, string sql, Dictionary<string, string> bound)
        {
            List<Result> results = new List<Result>();
            tok = Tokenize(sql);
            pos = 0;
            session = s;
            parameters = bound;
            try
            {
                while (Peek != null)
                {
                    // GO is skipped here; SQL Server itself gives a syntax error, since only
                    // client tools split batches on GO.
                    if (Accept(";") || Accept("GO"))
                        continue;
                    results.Add(Statement());
                }
            }
            catch (SqlError e)
            {
                e.Data["results"] = results;
                throw;
            }
            return results;
        }

        Result Statement()
        {
            Result r = new Result();
            if (Accept("IF"))
            {
                // Only IF @@TRANCOUNT > 0 is understood; when false, just the next word and an
                // optional TRAN or TRANSACTION are skipped.
                if (!Accept("@@TRANCOUNT") || !Accept(">") || !Accept("0"))
                    throw Syntax();
                if (session.TranCount > 0)
                    return Statement();
                pos++;
                if (!Accept("TRANSACTION"))
                    Accept("TRAN");
                return r;
            }
            if (Accept("BEGIN"))
            {
                if (!Accept("TRANSACTION"))
                    Expect("TRAN");
                session.TranCount++;
            }
            else if (Accept("COMMIT"))
            {
                if (!Accept("TRANSACTION"))
                    Accept("TRAN");
                if (session.TranCount == 0)
                    throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (--session.TranCount == 0)
                    session.Saved.Clear();
            }
            else if (Accept("ROLLBACK"))
            {
                if (!Accept("TRANSACTION"))
                    Accept("TRAN");
                if (session.TranCount == 0)
                    throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                Rollback(session);
            }
            else if (Accept("SET"))
            {
                // SET options are read past and have no effect, unlike SQL Server, which applies
                // settings such as IDENTITY_INSERT or XACT_ABORT.
                while (Peek != null && !Is(";") && !Is("BEGIN"))
                    pos++;
            }
            else if (Accept("CREATE"))
            {
                if (Accept("TABLE"))
                    CreateTable();
                else
                    CreateIndex();
            }
            else if (Accept("DROP"))
            {
                if (Accept("TABLE"))
                {
                    Table t = GetTable(Dotted());
                    Save(t.Name);
                    tables.Remove(t.Name);
                }
                else
                {
                    Expect("INDEX");
                    DropIndex();
                }
            }
            else if (Accept("ALTER"))
            {
                Expect("TABLE");
                AlterTable();
            }
            else if (Accept("INSERT"))
                r.Count = Insert();
            else if (Accept("SELECT"))
                Select(r);
            else if (Accept("UPDATE"))
                r.Count = Update();
            else if (Accept("EXEC") || Accept("EXECUTE"))
            {
                // The procedure name is one part only, so EXEC sys.sp_rename fails here as a
                // syntax error, while SQL Server accepts it.
                string proc = Name();
                List<string> args = new List<string>();
                if (Peek != null && !Is(";") && !Is("GO"))
                {
                    do
                    {
                        // A named argument, @objname = 'x', is taken by its position
                        if (Peek.Kind == 'v' && pos + 1 < tok.Count && tok[pos + 1].Text == "=")
                            pos += 2;
                        args.Add((Peek.Kind == 'w' || Peek.Kind == 'i') && !Is("NULL") ? Name() : Literal());
                    }
                    while (Accept(","));
                }
                return Call(session, proc, args);
            }
            else if (Accept("GRANT"))
            {
                while (!Accept("ON"))
                    Name();
                GetTable(Dotted());
                Expect("TO");
                Name();
            }
            else
                throw Syntax();
            return r;
        }

        Column ColumnDefinition(Table table, string name)
        {
            Column c = new Column { Name = name, Type = Name().ToLower() };
            c.Size = c.Type == "int" ? 10 : c.Type.EndsWith("text") ? int.MaxValue : 1;
            if (Accept("("))
            {
                c.Size = Accept("MAX") ? int.MaxValue : int.Parse(Literal());
                if (Accept(","))
                    Literal();
                Expect(")");
            }
            // DEFAULT takes only a bare constant, not the parenthesised form SQL Server also
            // accepts; a CONSTRAINT name is read and dropped.
            while (true)
            {
                if (Accept("IDENTITY"))
                {
                    c.Identity = true;
                    c.Nullable = false;
                    if (Accept("("))
                    {
                        table.NextIdentity = int.Parse(Literal());
                        Expect(",");
                        Literal();
                        Expect(")");
                    }
                }
                else if (Accept("NULL"))
                    c.Nullable = true;
                else if (Accept("NOT"))
                {
                    Expect("NULL");
                    c.Nullable = false;
                }
                else if (Accept("DEFAULT"))
                    c.Default = Literal();
                else if (Accept("CONSTRAINT"))
                    Name();
                else if (Accept("PRIMARY"))
                {
                    Expect("KEY");
                    c.Nullable = false;
                    // Named PK_ plus the table name, where SQL Server gives an unnamed primary key
                    // a system-generated name.
                    AddPrimaryKey(table, "PK_" + table.Name, new List<string> { c.Name });
                }
                else
                    return c;
            }
        }

        void AddPrimaryKey(Table table, string name, List<string> columns)
        {
            if (table.Indexes.Any(i => i.Primary))
                throw new SqlError(1779, "Table '{0}' already has a primary key defined on it.", table.Name);
            table.Indexes.Insert(0, new Index { Name = name, Columns = columns, Unique = true, Primary = true });
        }

        /// <summary>
        /// CONSTRAINT name PRIMARY KEY (columns), or PRIMARY KEY (columns); false when neither comes
        /// </summary>
        bool TableConstraint(Table table)
        {
            string name = "PK_" + table.Name;
            if (Accept("CONSTRAINT"))
                name = Name();
            else if (!Is("PRIMARY"))
                return false;
            Expect("PRIMARY");
            Expect("KEY");
            List<string> columns = NameList();
            foreach (string column in columns)
                table.Columns[table.Col(column)].Nullable = false;
            AddPrimaryKey(table, name, columns);
            return true;
        }

        void AddTable(Table table)
        {
            if (tables.ContainsKey(table.Name))
                throw new SqlError(2714, "There is already an object named '{0}' in the database.", table.Name);
            Save(table.Name);
            tables[table.Name] = table;
        }

        void CreateTable()
        {
            List<string> name = Dotted();
            Table table = new Table { Name = name[name.Count - 1] };
            Expect("(");
            do
            {
                if (!TableConstraint(table))
                    table.Columns.Add(ColumnDefinition(table, Name()));
            }
            while (Accept(","));
            Expect(")");
            AddTable(table);
        }

        void CreateIndex()
        {
            bool unique = Accept("UNIQUE");
            Expect("INDEX");
            // An index name already used on the table is accepted, unlike SQL Server; CLUSTERED
            // and NONCLUSTERED are not understood.
            string name = Name();
            Expect("ON");
            Table t = GetTable(Dotted());
            List<string> columns = NameList();
            foreach (string column in columns)
                t.Col(column);
            Save(t.Name);
            t.Indexes.Add(new Index { Name = name, Columns = columns, Unique = unique });
        }

        void DropIndex()
        {
            // Only DROP INDEX table.index is read; the DROP INDEX index ON table form SQL Server
            // also accepts gives a syntax error.
            List<string> name = Dotted();
            if (name.Count < 2)
                throw Syntax();
            Table t = GetTable(name.GetRange(0, name.Count - 1));
            string full = t.Name + "." + name[name.Count - 1];
            Index index = t.Indexes.Find(i => Same(i.Name, name[name.Count - 1]));
            if (index == null)
                throw new SqlError(3701, "Cannot drop the index '{0}', because it does not exist or you do not have permission.", full);
            if (index.Primary)
                throw new SqlError(3723, "An explicit DROP INDEX is not allowed on index '{0}'. It is being used for PRIMARY KEY constraint enforcement.", full);
            Save(t.Name);
            t.Indexes.Remove(index);
        }

        /// <summary>
        /// An index on the column forbids altering or dropping it
        /// </summary>
        static void CheckNoIndex(Table t, string column, string action)
        {
            Index index = t.Indexes.Find(i => i.Columns.Any(c => Same(c, column)));
            if (index != null)
                throw new SqlError(5074, "The {0} '{1}' is dependent on column '{2}'. ALTER TABLE {3} {2} failed because one or more objects access this column.",
                    index.Primary ? "object" : "index", index.Name, column, action);
        }

        void AlterTable()
        {
            Table t = GetTable(Dotted());
            Save(t.Name);
            if (Accept("ALTER"))
            {
                Expect("COLUMN");
                Column c = t.Columns[t.Col(Name())];
                CheckNoIndex(t, c.Name, "ALTER COLUMN");
                Column n = ColumnDefinition(t, c.Name);
                // Type, size and nullability change without converting or checking stored values,
                // so NOT NULL passes over existing nulls, unlike SQL Server.
                c.Type = n.Type;
                c.Size = n.Size;
                c.Nullable = n.Nullable;
            }
            else if (Accept("DROP"))
            {
                Expect("COLUMN");
                do
                {
                    int i = t.Col(Name());
                    // Only indexes block the drop; SQL Server also refuses to drop a column that a
                    // DEFAULT constraint depends on.
                    CheckNoIndex(t, t.Columns[i].Name, "DROP COLUMN");
                    t.Columns.RemoveAt(i);
                    foreach (List<string> row in t.Rows)
                        row.RemoveAt(i);
                }
                while (Accept(","));
            }
            else
            {
                Expect("ADD");
                do
                {
                    if (TableConstraint(t))
                        continue;
                    Column c = ColumnDefinition(t, Name());
                    if (t.Columns.Any(x => Same(x.Name, c.Name)))
                        throw new SqlError(2705, "Column names in each table must be unique. Column name '{0}' in table '{1}' is specified more than once.", c.Name, t.Name);
                    if (!c.Nullable && c.Default == null && !c.Identity && t.Rows.Count > 0)
                        throw new SqlError(4901, "ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '{0}' cannot be added to non-empty table '{1}' because it does not satisfy these conditions.", c.Name, t.Name);
                    t.Columns.Add(c);
                    foreach (List<string> row in t.Rows)
                        row.Add(c.Identity ? (t.NextIdentity++).ToString() : c.Default);
                }
                while (Accept(","));
            }
        }

        int Insert()
        {
            Accept("INTO");
            Table t = GetTable(Dotted());
            List<int> columns = Is("(") ? NameList().Select(t.Col).ToList()
                : Enumerable.Range(0, t.Columns.Count).Where(i => !t.Columns[i].Identity).ToList();
            Expect("VALUES");
            Save(t.Name);
            int count = 0;
            do
            {
                // Values are stored as given: type, size, NOT NULL, unique indexes and
                // IDENTITY_INSERT go unchecked, where SQL Server would raise errors.
                List<string> row = t.Columns.Select(c => c.Identity ? (t.NextIdentity++).ToString() : c.Default).ToList();
                Expect("(");
                for (int i = 0; i < columns.Count; i++)
                {
                    if (i > 0)
                        Expect(",");
                    row[columns[i]] = Literal();
                }
                Expect(")");
                t.Rows.Add(row);
                count++;
            }
            while (Accept(","));
            return count;
        }

        void Select(Result r)
        {
            List<List<string>> refs = new List<List<string>>();
            bool all = Accept("*");
            if (!all)
            {
                do
                    refs.Add(Dotted());
                while (Accept(","));
            }
            List<string> into = Accept("INTO") ? Dotted() : null;
            Expect("FROM");
            Table t = GetTable(Dotted());
            List<Table> from = new List<Table> { t };
            List<int> columns = all ? Enumerable.Range(0, t.Columns.Count).ToList() : refs.Select(x => Resolve(x, from).Column).ToList();
            List<Operand[]> where = Where(from);
            r.Names = columns.Select(i => t.Columns[i].Name).ToList();
            foreach (List<string> row in t.Rows)
            {
                if (Matches(where, new List<string>[] { row }))
                    r.Rows.Add(columns.Select(i => row[i]).ToList());
            }
            r.Count = r.Rows.Count;
            if (into == null)
                return;
            Table copy = new Table { Name = into[into.Count - 1], NextIdentity = t.NextIdentity };
            copy.Columns = columns.Select(i => t.Columns[i].Clone()).ToList();
            copy.Columns.ForEach(c => c.Default = null);
            copy.Rows = r.Rows;
            AddTable(copy);
            r.Names = null;
        }

        /// <summary>
        /// The column of one of the tables that the name, qualified or not, names
        /// </summary>
        static Operand Resolve(List<string> name, List<Table> from)
        {
            string column = name[name.Count - 1];
            for (int i = 0; i < from.Count; i++)
            {
                if (name.Count > 1 && !Same(from[i].Name, name[name.Count - 2]))
                    continue;
                if (from[i].Columns.Any(c => Same(c.Name, column)))
                    return new Operand { Table = i, Column = from[i].Col(column) };
            }
            throw new SqlError(207, "Invalid column name '{0}'.", column);
        }

        Operand Operand(List<Table> from)
        {
            if (Accept("OBJECT_ID"))
            {
                Expect("(");
                string name = Literal();
                Expect(")");
                Table t;
                // Gives the table's name, or null for anything but a table, instead of SQL
                // Server's integer object id.
                return new Operand { Value = name != null && tables.TryGetValue(Parts(name).LastOrDefault() ?? "", out t) ? t.Name : null };
            }
            if (Peek != null && (Peek.Kind == 'w' || Peek.Kind == 'i') && !Is("NULL"))
                return Resolve(Dotted(), from);
            return new Operand { Value = Literal() };
        }

        /// <summary>
        /// WHERE a = b [AND c IN (d, e) ...], as pairs of operands
        /// </summary>
        List<Operand[]> Where(List<Table> from)
        {
            List<Operand[]> pairs = new List<Operand[]>();
            if (!Accept("WHERE"))
                return pairs;
            do
            {
                Operand left = Operand(from);
                if (Accept("IN"))
                {
                    Operand list = new Operand { Values = new List<string>() };
                    Expect("(");
                    do
                        list.Values.Add(Literal());
                    while (Accept(","));
                    Expect(")");
                    pairs.Add(new Operand[] { left, list });
                    continue;
                }
                Expect("=");
                pairs.Add(new Operand[] { left, Operand(from) });
            }
            while (Accept("AND"));
            return pairs;
        }

        static bool Matches(List<Operand[]> where, List<string>[] rows)
        {
            foreach (Operand[] pair in where)
            {
                string left = pair[0].Get(rows);
                // Compares as ordinal, case-sensitive text, so 'abc' differs from 'ABC' and '01'
                // from '1', unlike SQL Server's default collation and numeric types.
                if (left == null || (pair[1].Values != null ? !pair[1].Values.Contains(left) : left != pair[1].Get(rows)))
                    return false;
            }
            return true;
        }

        int Update()
        {
            Table t = GetTable(Dotted());
            Expect("SET");
            List<List<string>> targets = new List<List<string>>();
            int setStart = pos;
            do
            {
                targets.Add(Dotted());
                Expect("=");
                while (Peek != null && !Is(",") && !Is("FROM") && !Is("WHERE") && !Is(";"))
                    pos++;
            }
            while (Accept(","));
            List<Table> from = new List<Table> { t };
            if (Accept("FROM"))
            {
                from.Clear();
                do
                    from.Add(GetTable(Dotted()));
                while (Accept(","));
            }
            int target = from.IndexOf(t);
            if (target < 0)
                throw new SqlError(4104, "The multi-part identifier '{0}' could not be bound.", t.Name);
            List<Operand[]> where = Where(from);
            int end = pos;
            List<Operand> values = new List<Operand>();
            pos = setStart;
            for (int i = 0; i < targets.Count; i++)
            {
                if (i > 0)
                    Expect(",");
                Dotted();
                Expect("=");
                // Each value is one column or constant; tokens after it in the last assignment are
                // ignored, while SQL Server evaluates full expressions.
                values.Add(Operand(from));
            }
            pos = end;
            List<int> columns = targets.Select(x => t.Col(x[x.Count - 1])).ToList();
            Save(t.Name);
            int count = 0;
            List<string>[] rows = new List<string>[from.Count];
            foreach (List<string>[] combination in Combinations(from, 0, rows))
            {
                if (!Matches(where, combination))
                    continue;
                List<string> newValues = values.Select(v => v.Get(combination)).ToList();
                for (int i = 0; i < columns.Count; i++)
                    combination[target][columns[i]] = newValues[i];
                // Counts matching combinations, so a target row matched by two FROM rows is
                // updated and counted twice; SQL Server counts it once.
                count++;
            }
            return count;
        }

        static IEnumerable<List<string>[]> Combinations(List<Table> from, int level, List<string>[] rows)
        {
            if (level == from.Count)
            {
                yield return rows;
                yield break;
            }
            foreach (List<string> row in from[level].Rows)
            {
                rows[level] = row;
                foreach (List<string>[] combination in Combinations(from, level + 1, rows))
                    yield return combination;
            }
        }

        /// <summary>
        /// The system procedures, from EXEC or from an RPC
        /// </summary>
        public Result Call(Session s, string proc, List<string> args)
        {
            session = s;
            Result r = new Result();
            string arg = args.Count > 0 ? args[0] : null;
            Table t = null;
            if (arg != null)
                tables.TryGetValue(Parts(arg).LastOrDefault() ?? "", out t);
            switch (proc.ToLower())
            {
                case "sp_tables":
                    r.Names = new List<string> { "TABLE_QUALIFIER", "TABLE_OWNER", "TABLE_NAME", "TABLE_TYPE", "REMARKS" };
                    // Arguments are ignored and only user tables are listed; SQL Server's
                    // sp_tables filters by its arguments and lists views too.
                    foreach (Table x in tables.Values)
                        r.Rows.Add(new List<string> { "master", "dbo", x.Name, "TABLE", null });
                    break;
                case "sp_columns":
                    // Only a subset of SQL Server's sp_columns columns, which begin with
                    // TABLE_QUALIFIER, so positions differ from the real result.
                    r.Names = new List<string> { "TABLE_OWNER", "TABLE_NAME", "COLUMN_NAME", "TYPE_NAME", "PRECISION", "NULLABLE" };
                    if (t != null)
                        foreach (Column c in t.Columns)
                            r.Rows.Add(new List<string> { "dbo", t.Name, c.Name, c.Type + (c.Identity ? " identity" : ""), c.Size.ToString(), c.Nullable ? "1" : "0" });
                    break;
                case "sp_statistics":
                    // Fewer columns than SQL Server's sp_statistics (no qualifiers, cardinality or
                    // pages), and every primary key is reported as clustered.
                    r.Names = new List<string> { "TABLE_NAME", "NON_UNIQUE", "INDEX_NAME", "TYPE", "SEQ_IN_INDEX", "COLUMN_NAME" };
                    if (t == null)
                        break;
                    r.Rows.Add(new List<string> { t.Name, null, null, "0", null, null });
                    foreach (Index i in t.Indexes.OrderBy(i => i.Unique ? 0 : 1).ThenBy(i => i.Primary ? 1 : 3).ThenBy(i => i.Name))
                        for (int k = 0; k < i.Columns.Count; k++)
                            r.Rows.Add(new List<string> { t.Name, i.Unique ? "0" : "1", i.Name, i.Primary ? "1" : "3", (k + 1).ToString(), i.Columns[k] });
                    break;
                case "sp_helpindex":
                    if (t == null)
                        throw new SqlError(15009, "The object '{0}' does not exist in database 'master' or is invalid for this operation.", arg);
                    r.Names = new List<string> { "index_name", "index_description", "index_keys" };
                    // A table without indexes gives an empty result set here, whereas SQL Server
                    // only prints a message.
                    foreach (Index i in t.Indexes)
                        r.Rows.Add(new List<string> { i.Name, (i.Primary ? "clustered, unique, primary key" : i.Unique ? "nonclustered, unique" : "nonclustered") + " located on PRIMARY", string.Join(", ", i.Columns) });
                    break;
                case "sp_rename":
                    Rename(args);
                    break;
                default:
                    throw new SqlError(2812, "Could not find stored procedure '{0}'.", proc);
            }
            r.Count = r.Rows.Count;
            return r;
        }

        void Rename(List<string> args)
        {
            if (args.Count < 2 || args[0] == null || args[1] == null)
                throw new SqlError(15248, "Either the parameter @objname is ambiguous or the claimed @objtype is wrong.");
            List<string> name = Parts(args[0]);
            string newName = args[1];
            // Only column and table renames are handled; an INDEX rename, which SQL Server
            // supports, fails here.
            if (args.Count > 2 && Same(args[2], "COLUMN"))
            {
                if (name.Count < 2)
                    throw new SqlError(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
                Table t = GetTable(name.GetRange(0, name.Count - 1));
                Column c = t.Columns[t.Col(name[name.Count - 1])];
                if (t.Columns.Any(x => Same(x.Name, newName)))
                    throw new SqlError(15335, "Error: The new name '{0}' is already in use as a COLUMN name and would cause a duplicate that is not permitted.", newName);
                Save(t.Name);
                foreach (Index i in t.Indexes)
                    i.Columns = i.Columns.Select(x => Same(x, c.Name) ? newName : x).ToList();
                c.Name = newName;
            }
            else
            {
                Table t = GetTable(name);
                if (tables.ContainsKey(newName))
                    throw new SqlError(15335, "Error: The new name '{0}' is already in use as a OBJECT name and would cause a duplicate that is not permitted.", newName);
                Save(t.Name);
                Save(newName);
                tables.Remove(t.Name);
                t.Name = newName;
                tables[newName] = t;
            }
        }
    }
}
