// Stand-in for the EntityFramework6.Npgsql provider, written for this project: PostgreSQL SQL from EF6 command trees.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;

namespace Npgsql
{
    // Translates the command trees this project's queries produce. Every relational node becomes
    // (part of) a SELECT; the shape of its rows is a tree of Nodes whose leaves are SQL expressions
    // valid in that SELECT, so variables and nested row properties resolve to column references.
    // Constants travel as parameters @p0, @p1, ...; any node not handled throws NotSupportedException.
    internal sealed class SqlGenerator
    {
        sealed class Node
        {
            public readonly string Sql;
            public readonly List<KeyValuePair<string, Node>> Members;
            public Node(string sql) { Sql = sql; }
            public Node(List<KeyValuePair<string, Node>> members) { Members = members; }

            public Node Member(string name)
            {
                if (Members == null) throw new NotSupportedException("Property " + name + " of a scalar value.");
                foreach (var m in Members) if (m.Key == name) return m.Value;
                throw new InvalidOperationException("No member " + name + " in the row.");
            }

            public Node Map(Func<string, string> leaf)
            {
                return Sql != null ? new Node(leaf(Sql)) : new Node(Members.Select(m => Pair(m.Key, m.Value.Map(leaf))).ToList());
            }
        }

        // One SELECT under construction; operators merge into it while SQL semantics allow, else it is wrapped.
        sealed class Select
        {
            public string From, Limit, Offset;
            public Node Shape;
            public bool IsJoin;
            public List<string> Where = new List<string>();
            public List<string> GroupBy, OrderBy;

            public bool IsPlain { get { return Where.Count == 0 && GroupBy == null && OrderBy == null && Limit == null && Offset == null; } }
            public bool CanFilter { get { return GroupBy == null && Limit == null && Offset == null; } }
            public bool CanSort { get { return Limit == null && Offset == null; } }
            public bool CanGroup { get { return CanFilter && OrderBy == null; } }
        }

        readonly NpgsqlCommand _command;
        readonly List<KeyValuePair<string, Node>> _scope = new List<KeyValuePair<string, Node>>();
        readonly HashSet<string> _aliases = new HashSet<string>();
        int _parameterCount;

        public SqlGenerator(NpgsqlCommand command) { _command = command; }

        public string Generate(DbCommandTree tree)
        {
            foreach (var p in tree.Parameters)
                _command.Parameters.Add(NpgsqlServices.CreateParameter(p.Key, p.Value, null));

            if (tree is DbQueryCommandTree query)
            {
                if (!(query.Query.ResultType.EdmType is CollectionType))
                    throw new NotSupportedException("A query whose root is not a collection (" + query.Query.ExpressionKind + ").");
                Node names;
                return Render(Build(query.Query, "Root"), out names);
            }
            if (tree is DbInsertCommandTree insert) return Insert(insert);
            if (tree is DbUpdateCommandTree update) return Update(update);
            if (tree is DbDeleteCommandTree delete) return Delete(delete);
            if (tree is DbFunctionCommandTree function) return Function(function);
            throw new NotSupportedException("Command tree " + tree.GetType().Name + " is not supported by this provider.");
        }

        // ---- relational nodes -------------------------------------------------------------------

        Select Build(DbExpression e, string hint)
        {
            switch (e)
            {
                case DbScanExpression scan:
                {
                    var alias = Alias(hint);
                    var type = (EntityType)scan.Target.ElementType;
                    return new Select
                    {
                        From = Table(scan.Target) + " AS " + Quote(alias),
                        Shape = new Node(type.Properties.Select(p => Pair(p.Name, new Node(Quote(alias) + "." + Quote(p.Name)))).ToList())
                    };
                }
                case DbFilterExpression filter:
                {
                    var s = Input(filter.Input, x => x.CanFilter);
                    s.Where.Add(Bound(filter.Input.VariableName, s.Shape, () => Sql(filter.Predicate)));
                    return s;
                }
                case DbProjectExpression project:
                {
                    var s = Input(project.Input, x => true);
                    s.Shape = Bound(project.Input.VariableName, s.Shape, () => Translate(project.Projection));
                    return s;
                }
                case DbSortExpression sort:
                {
                    var s = Input(sort.Input, x => x.CanSort);
                    s.OrderBy = Bound(sort.Input.VariableName, s.Shape, () => SortKeys(sort.SortOrder));
                    return s;
                }
                case DbSkipExpression skip:
                {
                    var s = Input(skip.Input, x => x.CanSort);
                    s.OrderBy = Bound(skip.Input.VariableName, s.Shape, () => SortKeys(skip.SortOrder));
                    s.Offset = Sql(skip.Count);
                    return s;
                }
                case DbLimitExpression limit:
                {
                    if (limit.WithTies) throw new NotSupportedException("DbLimitExpression WITH TIES is not supported by this provider.");
                    var s = Build(limit.Argument, "Limit");
                    if (s.Limit != null) s = Wrap(s, "Limit");
                    s.Limit = Sql(limit.Limit);
                    return s;
                }
                case DbGroupByExpression group:
                    return GroupBy(group);
                case DbJoinExpression join:
                {
                    var left = FromItem(join.Left, false);
                    var right = FromItem(join.Right, true);
                    var condition = Bound(join.Left.VariableName, left.Shape,
                        () => Bound(join.Right.VariableName, right.Shape, () => Sql(join.JoinCondition)));
                    string kind;
                    switch (join.ExpressionKind)
                    {
                        case DbExpressionKind.InnerJoin: kind = " INNER JOIN "; break;
                        case DbExpressionKind.LeftOuterJoin: kind = " LEFT OUTER JOIN "; break;
                        // Cross joins and full outer joins throw in this stub, whereas
                        // EntityFramework6.Npgsql writes them as CROSS JOIN and FULL OUTER JOIN.
                        default: throw new NotSupportedException("Join kind " + join.ExpressionKind + " is not supported by this provider.");
                    }
                    return new Select
                    {
                        From = left.From + kind + right.From + " ON " + condition,
                        IsJoin = true,
                        Shape = new Node(new List<KeyValuePair<string, Node>> { Pair(join.Left.VariableName, left.Shape), Pair(join.Right.VariableName, right.Shape) })
                    };
                }
                default:
                    // Other relational nodes, such as Distinct, UnionAll, Except or Intersect,
                    // throw in this stub, while EntityFramework6.Npgsql translates them.
                    throw Unsupported(e);
            }
        }

        // The input of a unary operator, merged into one SELECT if the operator may extend it.
        Select Input(DbExpressionBinding binding, Func<Select, bool> canMerge)
        {
            var s = Build(binding.Expression, binding.VariableName);
            return canMerge(s) ? s : Wrap(s, binding.VariableName);
        }

        // A FROM item for a join: a table, a join or a bare projection of one is used as it is.
        Select FromItem(DbExpressionBinding binding, bool right)
        {
            var s = Build(binding.Expression, binding.VariableName);
            if (!s.IsPlain) return Wrap(s, binding.VariableName);
            if (right && s.IsJoin) s.From = "(" + s.From + ")";
            return s;
        }

        Select GroupBy(DbGroupByExpression group)
        {
            var s = Build(group.Input.Expression, group.Input.VariableName);
            if (!s.CanGroup) s = Wrap(s, group.Input.VariableName);
            var row = (RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType;
            var members = new List<KeyValuePair<string, Node>>();
            s.GroupBy = new List<string>();
            Push(group.Input.VariableName, s.Shape);
            Push(group.Input.GroupVariableName, s.Shape);
            for (int i = 0; i < group.Keys.Count; i++)
            {
                var key = Sql(group.Keys[i]);
                s.GroupBy.Add(key);
                members.Add(Pair(row.Properties[i].Name, new Node(key)));
            }
            for (int i = 0; i < group.Aggregates.Count; i++)
                members.Add(Pair(row.Properties[group.Keys.Count + i].Name, new Node(Aggregate(group.Aggregates[i]))));
            Pop(); Pop();
            s.Shape = new Node(members);
            return s;
        }

        string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            // Only Edm.Count without DISTINCT is accepted in this stub, whereas
            // EntityFramework6.Npgsql also translates Sum, Min, Max, Avg and DISTINCT aggregates.
            if (function == null || function.Distinct || function.Function.NamespaceName != "Edm")
                throw new NotSupportedException("Aggregate " + aggregate.GetType().Name + (function != null && function.Distinct ? " DISTINCT" : "") + " is not supported by this provider.");
            var args = string.Join(", ", function.Arguments.Select(Sql));
            switch (function.Function.Name)
            {
                case "Count": return "CAST(COUNT(" + args + ") AS int4)";
                default: throw new NotSupportedException("Aggregate function Edm." + function.Function.Name + " is not supported by this provider.");
            }
        }

        List<string> SortKeys(IList<DbSortClause> keys)
        {
            return keys.Select(k =>
            {
                if (!string.IsNullOrEmpty(k.Collation)) throw new NotSupportedException("Sort collation is not supported by this provider.");
                return Sql(k.Expression) + (k.Ascending ? "" : " DESC");
            }).ToList();
        }

        Select Wrap(Select s, string hint)
        {
            Node names;
            var sql = Render(s, out names);
            var alias = Quote(Alias(hint));
            return new Select { From = "(" + sql + ") AS " + alias, Shape = names.Map(c => alias + "." + Quote(c)) };
        }

        // The SELECT text; names receives the shape with each leaf replaced by its column name.
        string Render(Select s, out Node names)
        {
            var columns = new List<string>();
            var used = new HashSet<string>();
            names = Flatten(s.Shape, "C", columns, used);
            var sql = new StringBuilder("SELECT ");
            sql.Append(columns.Count == 0 ? "1" : string.Join(", ", columns));
            if (s.From != null) sql.Append(" FROM ").Append(s.From);
            if (s.Where.Count > 0) sql.Append(" WHERE ").Append(string.Join(" AND ", s.Where));
            if (s.GroupBy != null && s.GroupBy.Count > 0) sql.Append(" GROUP BY ").Append(string.Join(", ", s.GroupBy));
            if (s.OrderBy != null && s.OrderBy.Count > 0) sql.Append(" ORDER BY ").Append(string.Join(", ", s.OrderBy));
            if (s.Limit != null) sql.Append(" LIMIT ").Append(s.Limit);
            if (s.Offset != null) sql.Append(" OFFSET ").Append(s.Offset);
            return sql.ToString();
        }

        static Node Flatten(Node n, string key, List<string> columns, HashSet<string> used)
        {
            if (n.Sql == null)
                return new Node(n.Members.Select(m => Pair(m.Key, Flatten(m.Value, m.Key, columns, used))).ToList());
            var name = key;
            for (int i = 1; !used.Add(name); i++) name = key + "_" + i;
            columns.Add(n.Sql + " AS " + Quote(name));
            return new Node(name);
        }

        // ---- scalar nodes ---------------------------------------------------------------------

        string Sql(DbExpression e)
        {
            var n = Translate(e);
            if (n.Sql == null) throw new NotSupportedException("A row value (" + e.ExpressionKind + ") where a scalar is expected.");
            return n.Sql;
        }

        Node Translate(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v:
                    for (int i = _scope.Count - 1; i >= 0; i--)
                        if (_scope[i].Key == v.VariableName) return _scope[i].Value;
                    throw new InvalidOperationException("Unbound variable " + v.VariableName);
                case DbPropertyExpression p:
                    return Translate(p.Instance).Member(p.Property.Name);
                case DbNewInstanceExpression n when n.ResultType.EdmType is RowType row:
                    return new Node(row.Properties.Select((p, i) => Pair(p.Name, Translate(n.Arguments[i]))).ToList());
                case DbConstantExpression c:
                    return new Node(AddParameter(c.ResultType, c.Value));
                case DbNullExpression _:
                    return new Node("CAST(NULL AS " + NpgsqlServices.StoreTypeName(e.ResultType) + ")");
                case DbParameterReferenceExpression p:
                    return new Node("@" + p.ParameterName);
                case DbComparisonExpression c:
                    return new Node("(" + Sql(c.Left) + Comparison(c.ExpressionKind) + Sql(c.Right) + ")");
                case DbAndExpression a:
                    return new Node("(" + Sql(a.Left) + " AND " + Sql(a.Right) + ")");
                case DbOrExpression o:
                    return new Node("(" + Sql(o.Left) + " OR " + Sql(o.Right) + ")");
                // NOT is handled here only around IsEmpty, so any other NOT reaches the default
                // case and throws, unlike EntityFramework6.Npgsql, which writes NOT for any
                // predicate.
                case DbNotExpression n when n.Argument is DbIsEmptyExpression empty:
                {
                    Node names;
                    return new Node("(EXISTS (" + Render(Build(empty.Argument, "Exists"), out names) + "))");
                }
                case DbIsNullExpression n:
                    return new Node("(" + Sql(n.Argument) + " IS NULL)");
                case DbCaseExpression c:
                {
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < c.When.Count; i++)
                        sql.Append(" WHEN ").Append(Sql(c.When[i])).Append(" THEN ").Append(Sql(c.Then[i]));
                    return new Node(sql.Append(" ELSE ").Append(Sql(c.Else)).Append(" END").ToString());
                }
                case DbInExpression i:
                    return new Node("(" + Sql(i.Item) + " IN (" + string.Join(", ", i.List.Select(Sql)) + "))");
                case DbFunctionExpression f:
                    return new Node(Function(f));
                default:
                    // Arithmetic, LIKE, CAST and other scalar nodes throw in this stub, unlike
                    // EntityFramework6.Npgsql, which writes SQL for them.
                    throw Unsupported(e);
            }
        }

        static string Comparison(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.LessThan: return " < ";
                case DbExpressionKind.LessThanOrEquals: return " <= ";
                case DbExpressionKind.GreaterThan: return " > ";
                case DbExpressionKind.GreaterThanOrEquals: return " >= ";
                default: throw new NotSupportedException("Comparison " + kind + " is not supported by this provider.");
            }
        }

        // Canonical functions the project's queries use.
        string Function(DbFunctionExpression f)
        {
            // Store functions called inside a query throw in this stub, unlike
            // EntityFramework6.Npgsql, which calls them by name.
            if (f.Function.NamespaceName != "Edm")
                throw new NotSupportedException("Function " + f.Function.FullName + " in a query is not supported by this provider.");
            var args = f.Arguments.Select(Sql).ToList();
            switch (f.Function.Name)
            {
                case "ToUpper": return "upper(" + args[0] + ")";
                case "IndexOf": return "strpos(" + args[1] + ", " + args[0] + ")"; // string.Contains arrives as IndexOf(..) > 0
                // Only ToUpper and IndexOf are mapped in this stub, whereas
                // EntityFramework6.Npgsql maps many more canonical functions, such as ToLower,
                // Trim, Length and Substring.
                default: throw new NotSupportedException("Canonical function Edm." + f.Function.Name + " is not supported by this provider.");
            }
        }

        // ---- modification and function commands -------------------------------------------------

        string Insert(DbInsertCommandTree tree)
        {
            // An insert with no set clauses throws in this stub, while EntityFramework6.Npgsql
            // writes it as INSERT ... DEFAULT VALUES.
            if (tree.SetClauses.Count == 0) throw new NotSupportedException("DbInsertCommandTree without set clauses is not supported by this provider.");
            var table = Target(tree.Target);
            var columns = new List<string>();
            var values = new List<string>();
            foreach (DbSetClause set in tree.SetClauses)
            {
                columns.Add(Quote(((DbPropertyExpression)set.Property).Property.Name));
                values.Add(Sql(set.Value));
            }
            return "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")" + Returning(tree.Returning);
        }

        string Update(DbUpdateCommandTree tree)
        {
            if (tree.SetClauses.Count == 0) throw new NotSupportedException("DbUpdateCommandTree without set clauses is not supported by this provider.");
            var table = Target(tree.Target);
            var sets = tree.SetClauses.Cast<DbSetClause>()
                .Select(set => Quote(((DbPropertyExpression)set.Property).Property.Name) + " = " + Sql(set.Value));
            return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + Sql(tree.Predicate) + Returning(tree.Returning);
        }

        string Delete(DbDeleteCommandTree tree)
        {
            return "DELETE FROM " + Target(tree.Target) + " WHERE " + Sql(tree.Predicate);
        }

        // The table of a modification; its variable stays bound to unqualified column names.
        string Target(DbExpressionBinding target)
        {
            var scan = (DbScanExpression)target.Expression;
            var type = (EntityType)scan.Target.ElementType;
            Push(target.VariableName, new Node(type.Properties.Select(p => Pair(p.Name, new Node(Quote(p.Name)))).ToList()));
            return Table(scan.Target);
        }

        string Returning(DbExpression returning)
        {
            if (returning == null) return "";
            var row = Translate(returning);
            if (row.Sql != null) throw new NotSupportedException("RETURNING of a scalar value.");
            return " RETURNING " + string.Join(", ", row.Members.Select(m => m.Value.Sql + " AS " + Quote(m.Key)));
        }

        // Stored functions (IsComposable=false): their parameters come from the tree under the SSDL names.
        string Function(DbFunctionCommandTree tree)
        {
            var function = tree.EdmFunction;
            var name = (string.IsNullOrEmpty(function.Schema) ? "" : Quote(function.Schema) + ".")
                + Quote(function.StoreFunctionNameAttribute ?? function.Name);
            var call = name + "(" + string.Join(", ", function.Parameters.Select(p => "@" + p.Name)) + ")";
            return tree.ResultType == null ? "SELECT " + call : "SELECT * FROM " + call;
        }

        // ---- helpers --------------------------------------------------------------------------

        string AddParameter(TypeUsage type, object value)
        {
            var name = "p" + _parameterCount++;
            _command.Parameters.Add(NpgsqlServices.CreateParameter(name, type, value));
            return "@" + name;
        }

        T Bound<T>(string variable, Node shape, Func<T> body)
        {
            Push(variable, shape);
            try { return body(); }
            finally { Pop(); }
        }

        void Push(string variable, Node shape) { _scope.Add(Pair(variable, shape)); }
        void Pop() { _scope.RemoveAt(_scope.Count - 1); }

        string Alias(string hint)
        {
            var alias = hint;
            for (int i = 1; !_aliases.Add(alias); i++) alias = hint + "_" + i;
            return alias;
        }

        static string Table(EntitySetBase set)
        {
            var schema = set.Schema;
            return (string.IsNullOrEmpty(schema) ? "" : Quote(schema) + ".") + Quote(set.Table ?? set.Name);
        }

        static string Quote(string identifier) { return "\"" + identifier.Replace("\"", "\"\"") + "\""; }

        static KeyValuePair<string, Node> Pair(string key, Node value) { return new KeyValuePair<string, Node>(key, value); }

        static NotSupportedException Unsupported(DbExpression e)
        {
            return new NotSupportedException("Expression " + e.GetType().Name + " (" + e.ExpressionKind + ") is not supported by this provider.");
        }
    }
}
