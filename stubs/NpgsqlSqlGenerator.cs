// Part of the stand-in EF6 provider for PostgreSQL: turns Entity Framework command trees into
// PostgreSQL SQL. Every relational input becomes a subquery whose columns are flat: a member of a nested
// row is named by its path ("left.party_name"), so a property chain v.left.party_name reads "v"."left.party_name".
// Constants are sent as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;

namespace Npgsql
{
    public class NpgsqlSqlGenerator
    {
        readonly NpgsqlCommand command;
        readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

        public NpgsqlSqlGenerator(NpgsqlCommand command)
        {
            this.command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Query(query.Query);
                case DbInsertCommandTree insert:
                    var columns = insert.SetClauses.Cast<DbSetClause>().ToList();
                    string sql = "INSERT INTO " + Table(insert.Target) + (columns.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", columns.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))) +
                        ") VALUES (" + string.Join(", ", columns.Select(c => Scalar(c.Value))) + ")");
                    return sql + Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    return "UPDATE " + Table(update.Target) + " SET " +
                        string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value))) +
                        " WHERE " + Scalar(update.Predicate) + Returning(update.Returning);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + Table(delete.Target) + " WHERE " + Scalar(delete.Predicate);
            }
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + SelectList(returning);
        }

        string Table(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            return Quote(set.Schema ?? "public") + "." + Quote(set.Table ?? set.Name) + " AS " + Quote(target.VariableName);
        }

        /// <summary>A whole SELECT statement for a relational expression.</summary>
        string Query(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return "SELECT * FROM " + Quote(scan.Target.Schema ?? "public") + "." + Quote(scan.Target.Table ?? scan.Target.Name);
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbProjectExpression project:
                    return "SELECT " + SelectList(project.Projection) + " FROM " + From(project.Input);
                case DbSortExpression sort:
                    return "SELECT * FROM " + From(sort.Input) + OrderBy(sort.SortOrder);
                case DbSkipExpression skip:
                    return "SELECT * FROM " + From(skip.Input) + OrderBy(skip.SortOrder) + " OFFSET " + Scalar(skip.Count);
                case DbLimitExpression limit:
                    string argument = limit.Argument is DbSortExpression || limit.Argument is DbSkipExpression
                        ? Query(limit.Argument) : "SELECT * FROM (" + Query(limit.Argument) + ") AS " + Quote("limit");
                    return argument + " LIMIT " + Scalar(limit.Limit);
                case DbDistinctExpression distinct:
                    return "SELECT DISTINCT * FROM (" + Query(distinct.Argument) + ") AS " + Quote("distinct");
                case DbUnionAllExpression union:
                    return "(" + Query(union.Left) + ") UNION ALL (" + Query(union.Right) + ")";
                case DbJoinExpression join:
                    string kind = join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT JOIN "
                        : join.ExpressionKind == DbExpressionKind.FullOuterJoin ? " FULL JOIN " : " INNER JOIN ";
                    return Joined(new[] { join.Left, join.Right }, From(join.Left) + kind + From(join.Right) + " ON " + Scalar(join.JoinCondition));
                case DbCrossJoinExpression cross:
                    return Joined(cross.Inputs, string.Join(" CROSS JOIN ", cross.Inputs.Select(From)));
                case DbApplyExpression apply:
                    string lateral = apply.ExpressionKind == DbExpressionKind.OuterApply
                        ? " LEFT JOIN LATERAL " + From(apply.Apply) + " ON TRUE" : " CROSS JOIN LATERAL " + From(apply.Apply);
                    return Joined(new[] { apply.Input, apply.Apply }, From(apply.Input) + lateral);
                case DbGroupByExpression group:
                    aliases[group.Input.GroupVariableName] = group.Input.VariableName;
                    var names = ((RowType)Element(group)).Properties.Select(p => Quote(p.Name)).ToList();
                    var items = group.Keys.Select(Scalar).Concat(group.Aggregates.Select(Aggregate)).ToList();
                    return "SELECT " + string.Join(", ", items.Select((item, i) => item + " AS " + names[i])) +
                        " FROM (" + Query(group.Input.Expression) + ") AS " + Quote(group.Input.VariableName) +
                        (group.Keys.Count == 0 ? "" : " GROUP BY " + string.Join(", ", group.Keys.Select(Scalar)));
                case DbNewInstanceExpression collection:
                    if (collection.Arguments.Count == 0)
                        return "SELECT " + string.Join(", ", Flat(Element(collection), "").Select(c => "NULL AS " + Name(c))) + " WHERE FALSE";
                    return string.Join(" UNION ALL ", collection.Arguments.Select(a => "SELECT " + SelectList(a)));
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        /// <summary>The inputs of a join side by side, each column named by its input's variable and its own path.</summary>
        string Joined(IEnumerable<DbExpressionBinding> inputs, string from)
        {
            var columns = inputs.SelectMany(b => Flat(Element(b.Expression), "").Select(c => Quote(b.VariableName) + "." + Name(c) + " AS " + Name(Path(b.VariableName, c))));
            return "SELECT " + string.Join(", ", columns) + " FROM " + from;
        }

        string From(DbExpressionBinding binding)
        {
            var scan = binding.Expression as DbScanExpression;
            string source = scan != null
                ? Quote(scan.Target.Schema ?? "public") + "." + Quote(scan.Target.Table ?? scan.Target.Name)
                : "(" + Query(binding.Expression) + ")";
            return source + " AS " + Quote(binding.VariableName);
        }

        string OrderBy(IList<DbSortClause> clauses)
        {
            return " ORDER BY " + string.Join(", ", clauses.Select(c => Scalar(c.Expression) + (c.Ascending ? " ASC" : " DESC")));
        }

        string Aggregate(DbAggregate aggregate)
        {
            var function = (DbFunctionAggregate)aggregate;
            string arguments = string.Join(", ", function.Arguments.Select(Scalar));
            return function.Function.Name.ToUpperInvariant() + "(" + (function.Distinct ? "DISTINCT " : "") + (arguments.Length == 0 ? "*" : arguments) + ")";
        }

        /// <summary>The select list of an expression: a row or entity spreads into its flat columns.</summary>
        string SelectList(DbExpression e)
        {
            return string.Join(", ", Columns(e, "").Select(c => c.Value + " AS " + Name(c.Key)));
        }

        IEnumerable<KeyValuePair<string, string>> Columns(DbExpression e, string path)
        {
            if (!(e.ResultType.EdmType is StructuralType))
                return new[] { new KeyValuePair<string, string>(path, Scalar(e)) };
            if (e is DbNewInstanceExpression row)
            {
                var members = ((StructuralType)row.ResultType.EdmType).Members.OfType<EdmProperty>().ToList();
                return row.Arguments.SelectMany((a, i) => Columns(a, Path(path, members[i].Name)));
            }
            if (e is DbNullExpression)
                return Flat(e.ResultType.EdmType, "").Select(c => new KeyValuePair<string, string>(Path(path, c), "NULL"));
            return Flat(e.ResultType.EdmType, "").Select(c => new KeyValuePair<string, string>(Path(path, c), Reference(e, c)));
        }

        /// <summary>A scalar expression.</summary>
        string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    if (constant.Value is bool)
                        return (bool)constant.Value ? "TRUE" : "FALSE";
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "c" + command.Parameters.Count;
                    parameter.DbType = DbTypeOf(constant.ResultType);
                    parameter.Value = constant.Value;
                    command.Parameters.Add(parameter);
                    return "@" + parameter.ParameterName;
                case DbParameterReferenceExpression reference:
                    return "@" + reference.ParameterName;
                case DbNullExpression _:
                    return e.ResultType.EdmType is PrimitiveType ? "CAST(NULL AS " + StoreTypeName(e) + ")" : "NULL";
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                    return Reference(e, "");
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + " " + Operator(comparison.ExpressionKind) + " " + Scalar(comparison.Right) + ")";
                case DbArithmeticExpression arithmetic:
                    if (arithmetic.ExpressionKind == DbExpressionKind.UnaryMinus)
                        return "(-" + Scalar(arithmetic.Arguments[0]) + ")";
                    return "(" + Scalar(arithmetic.Arguments[0]) + " " + Operator(arithmetic.ExpressionKind) + " " + Scalar(arithmetic.Arguments[1]) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbCaseExpression @case:
                    return "CASE" + string.Concat(@case.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(@case.Then[i]))) +
                        " ELSE " + Scalar(@case.Else) + " END";
                case DbCastExpression cast:
                    return "CAST(" + Scalar(cast.Argument) + " AS " + StoreTypeName(cast) + ")";
                case DbElementExpression element:
                    return "(" + Query(element.Argument) + ")";
                case DbIsEmptyExpression empty:
                    return "(NOT EXISTS (" + Query(empty.Argument) + "))";
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        /// <summary>A property chain from a variable, down to the flat column at the path given.</summary>
        string Reference(DbExpression e, string rest)
        {
            var path = new List<string>();
            while (e is DbPropertyExpression property)
            {
                path.Insert(0, property.Property.Name);
                e = property.Instance;
            }
            string variable = ((DbVariableReferenceExpression)e).VariableName;
            string alias;
            if (aliases.TryGetValue(variable, out alias))
                variable = alias;
            return Quote(variable) + "." + Name(Path(string.Join(".", path), rest));
        }

        static string Operator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return "=";
                case DbExpressionKind.NotEquals: return "<>";
                case DbExpressionKind.LessThan: return "<";
                case DbExpressionKind.LessThanOrEquals: return "<=";
                case DbExpressionKind.GreaterThan: return ">";
                case DbExpressionKind.GreaterThanOrEquals: return ">=";
                case DbExpressionKind.Plus: return "+";
                case DbExpressionKind.Minus: return "-";
                case DbExpressionKind.Multiply: return "*";
                case DbExpressionKind.Divide: return "/";
                case DbExpressionKind.Modulo: return "%";
            }
            throw new NotSupportedException(kind.ToString());
        }

        static EdmType Element(DbExpression collection)
        {
            return ((CollectionType)collection.ResultType.EdmType).TypeUsage.EdmType;
        }

        /// <summary>The flat column paths of a type: a primitive is one column, a row or entity its members.</summary>
        static IEnumerable<string> Flat(EdmType type, string prefix)
        {
            var structural = type as StructuralType;
            if (structural == null)
                return new[] { prefix };
            return structural.Members.OfType<EdmProperty>().SelectMany(p => Flat(p.TypeUsage.EdmType, Path(prefix, p.Name)));
        }

        static string Path(string prefix, string name)
        {
            return prefix.Length == 0 ? name : name.Length == 0 ? prefix : prefix + "." + name;
        }

        static string Name(string path)
        {
            return Quote(path.Length == 0 ? "X" : path);
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static string StoreTypeName(DbExpression e)
        {
            return StoreTypeName(((PrimitiveType)e.ResultType.EdmType).PrimitiveTypeKind);
        }

        public static string StoreTypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Byte: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.String: return "text";
            }
            throw new NotSupportedException(kind.ToString());
        }

        public static DbType DbTypeOf(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Byte: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                default: return DbType.String;
            }
        }
    }
}
