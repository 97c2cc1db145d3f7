// Part of the stand-in EF6 provider for PostgreSQL: turns Entity Framework command trees into
// PostgreSQL SQL. Every relational input becomes a subquery whose columns are flat: a member of a nested
// row is named by its path ("left.party_name"), so a property chain v.left.party_name reads "v"."left.party_name".
// Constants are sent as parameters. Only the trees that this project's LINQ produces are translated.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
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
                    return "INSERT INTO " + From(insert.Target) + " (" + string.Join(", ", columns.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))) +
                        ") VALUES (" + string.Join(", ", columns.Select(c => Scalar(c.Value))) + ")" + (insert.Returning == null ? "" : " RETURNING " + SelectList(insert.Returning));
                case DbUpdateCommandTree update:
                    return "UPDATE " + From(update.Target) + " SET " +
                        string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value))) +
                        " WHERE " + Scalar(update.Predicate);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + From(delete.Target) + " WHERE " + Scalar(delete.Predicate);
            }
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        /// <summary>A whole SELECT statement for a relational expression.</summary>
        string Query(DbExpression e)
        {
            switch (e)
            {
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbProjectExpression project:
                    return "SELECT " + SelectList(project.Projection) + " FROM " + From(project.Input);
                case DbSortExpression sort:
                    return "SELECT * FROM " + From(sort.Input) + " ORDER BY " + string.Join(", ", sort.SortOrder.Select(c => Scalar(c.Expression) + (c.Ascending ? " ASC" : " DESC")));
                case DbLimitExpression limit:
                    return Query(limit.Argument) + " LIMIT " + Scalar(limit.Limit);
                case DbJoinExpression join when join.ExpressionKind == DbExpressionKind.LeftOuterJoin:
                    // DefaultIfEmpty(): the input beside a one-row table, each column named by its input's variable and its own path.
                    var columns = new[] { join.Left, join.Right }.SelectMany(b => Flat(Element(b.Expression), "").Select(c => Quote(b.VariableName) + "." + Name(c) + " AS " + Name(Path(b.VariableName, c))));
                    return "SELECT " + string.Join(", ", columns) + " FROM " + From(join.Left) + " LEFT JOIN " + From(join.Right) + " ON " + Scalar(join.JoinCondition);
                case DbGroupByExpression group when group.Keys.Count == 0:
                    // Sum() and Max() over the whole input.
                    aliases[group.Input.GroupVariableName] = group.Input.VariableName;
                    var names = ((RowType)Element(group)).Properties.Select(p => Quote(p.Name)).ToList();
                    var items = group.Aggregates.Cast<DbFunctionAggregate>().Select(a => a.Function.Name.ToUpperInvariant() + "(" + Scalar(a.Arguments.Single()) + ")").ToList();
                    return "SELECT " + string.Join(", ", items.Select((item, i) => item + " AS " + names[i])) +
                        " FROM (" + Query(group.Input.Expression) + ") AS " + Quote(group.Input.VariableName);
                case DbNewInstanceExpression collection:
                    return "SELECT " + SelectList(collection.Arguments.Single());
            }
            // Relational forms outside this switch throw NotSupportedException here. These include
            // inner joins, grouping by keys, set operations and skipping rows, all of which the
            // Npgsql provider translates.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string From(DbExpressionBinding binding)
        {
            var scan = binding.Expression as DbScanExpression;
            string source = scan != null
                ? Quote(scan.Target.Schema) + "." + Quote(scan.Target.Name)
                : "(" + Query(binding.Expression) + ")";
            return source + " AS " + Quote(binding.VariableName);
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
                    return "CAST(NULL AS " + StoreTypeName(((PrimitiveType)e.ResultType.EdmType).PrimitiveTypeKind) + ")";
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                    return Reference(e, "");
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + " " + Operator(comparison.ExpressionKind) + " " + Scalar(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbCaseExpression @case:
                    return "CASE" + string.Concat(@case.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(@case.Then[i]))) +
                        " ELSE " + Scalar(@case.Else) + " END";
            }
            // Arithmetic, NOT, LIKE, casts and function calls reach this throw, though the Npgsql
            // provider translates them.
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
                case DbExpressionKind.LessThanOrEquals: return "<=";
                case DbExpressionKind.GreaterThan: return ">";
                case DbExpressionKind.GreaterThanOrEquals: return ">=";
            }
            // Only =, <=, > and >= are mapped, so < and <> throw here, where the Npgsql provider
            // emits them.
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
                // Kinds not listed, such as Decimal, Guid or binary, get DbType.String here, while
                // the Npgsql provider gives each of them its own type.
                default: return DbType.String;
            }
        }
    }
}
