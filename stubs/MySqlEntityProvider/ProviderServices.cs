// Stand-in for an Entity Framework 4 provider for MySQL/MariaDB: the services EF asks of the
// provider, a manifest for the store types that the model's SSDL uses, and a SQL generator for the
// command trees that this program makes and nothing beyond: select with filter, limit, sort, inner
// and left outer joins; insert returning the new identity; update; delete; every value a parameter.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MySqlConnector;

namespace MySqlEntityProvider
{
    public class ProviderServices : DbProviderServices
    {
        public static readonly ProviderServices Instance = new ProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(new SqlGenerator().Generate(commandTree));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The connection is ignored: every connection gets the same token, and
            // GetDbProviderManifest below ignores the token too, so no server version is read.
            return "MariaDB";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new ProviderManifest();
        }
    }

    public class ProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string Manifest = @"<ProviderManifest Namespace=""MySql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest""><Types>
<Type Name=""bigint"" PrimitiveTypeKind=""Int64"" />
<Type Name=""int"" PrimitiveTypeKind=""Int32"" />
<Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
<Type Name=""datetime"" PrimitiveTypeKind=""DateTime""><FacetDescriptions><Precision Minimum=""0"" Maximum=""6"" DefaultValue=""0"" Constant=""false"" /></FacetDescriptions></Type>
<Type Name=""varchar"" PrimitiveTypeKind=""String""><FacetDescriptions><MaxLength Minimum=""1"" Maximum=""65535"" DefaultValue=""255"" Constant=""false"" /><Unicode DefaultValue=""true"" Constant=""true"" /><FixedLength DefaultValue=""false"" Constant=""true"" /></FacetDescriptions></Type>
</Types></ProviderManifest>";

        public ProviderManifest() : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        /// <summary>
        /// Maps by primitive kind alone, so facets of the store type such as MaxLength or Precision
        /// are dropped; the SQL Server provider carries them over.
        /// </summary>
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            // Picks the first manifest type of the same kind, so Int64 gives bigint and String
            // gives varchar with its default MaxLength of 255; a kind with no manifest type
            // throws.
            return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().First(t => t.PrimitiveTypeKind == kind));
        }

        /// <summary>
        /// Returns no store schema information, where the SQL Server provider gives readers for its
        /// store schema definition and mapping.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            return null;
        }
    }

    /// <summary>
    /// Builds one statement: a query's scans, joins, filters, sort and limit all go into a single
    /// SELECT, since MariaDB ignores an ORDER BY inside a derived table.
    /// </summary>
    public class SqlGenerator
    {
        private readonly MySqlCommand _command = new MySqlCommand();
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private readonly StringBuilder _from = new StringBuilder();
        private readonly List<string> _where = new List<string>();
        private string _orderBy;
        private string _limit;

        public MySqlCommand Generate(DbCommandTree tree)
        {
            foreach (var parameter in tree.Parameters)
                _command.Parameters.Add(new MySqlParameter(parameter.Key, null));
            _command.CommandText = Statement(tree);
            return _command;
        }

        private string Statement(DbCommandTree tree)
        {
            if (tree is DbQueryCommandTree query)
            {
                var project = (DbProjectExpression)query.Query;
                Bind(project.Input);
                var sql = "SELECT " + Columns(project.Projection) + " FROM " + _from;
                if (_where.Count > 0)
                    sql += " WHERE " + string.Join(" AND ", _where);
                if (_orderBy != null)
                    sql += " ORDER BY " + _orderBy;
                return _limit == null ? sql : sql + " LIMIT " + _limit;
            }
            var modification = (DbModificationCommandTree)tree;
            var target = (DbScanExpression)modification.Target.Expression;
            var table = Quote(target.Target.Name);
            _aliases[modification.Target.VariableName] = table;
            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                    var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                        string.Join(", ", sets.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name))),
                        string.Join(", ", sets.Select(s => Expression(s.Value))));
                    if (insert.Returning == null)
                        return sql;
                    return string.Format("{0}; SELECT {1} FROM {2} WHERE ROW_COUNT() > 0 AND {2}.{3} = LAST_INSERT_ID()",
                        sql, Columns(insert.Returning), table, Quote(target.Target.ElementType.KeyMembers[0].Name));
                case DbUpdateCommandTree update:
                    return string.Format("UPDATE {0} SET {1} WHERE {2}", table,
                        string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Expression(s.Property) + " = " + Expression(s.Value))),
                        Expression(update.Predicate));
                case DbDeleteCommandTree delete:
                    return string.Format("DELETE FROM {0} WHERE {1}", table, Expression(delete.Predicate));
            }
            throw new NotSupportedException(tree.GetType().Name);
        }

        private string Bind(DbExpressionBinding binding)
        {
            return _aliases[binding.VariableName] = From(binding.Expression, binding.VariableName);
        }

        /// <summary>
        /// Adds the source to the FROM clause and returns the alias that its rows go by.
        /// </summary>
        private string From(DbExpression expression, string name)
        {
            string alias;
            switch (expression)
            {
                case DbScanExpression scan:
                    _from.Append(Quote(scan.Target.Name)).Append(" AS ").Append(Quote(name));
                    return Quote(name);
                case DbFilterExpression filter:
                    alias = Bind(filter.Input);
                    _where.Add(Expression(filter.Predicate));
                    return alias;
                case DbSortExpression sort:
                    alias = Bind(sort.Input);
                    _orderBy = string.Join(", ", sort.SortOrder.Select(k => Expression(k.Expression) + (k.Ascending ? "" : " DESC")));
                    return alias;
                case DbLimitExpression limit:
                    alias = From(limit.Argument, name);
                    _limit = Expression(limit.Limit);
                    return alias;
                case DbJoinExpression join when join.ExpressionKind != DbExpressionKind.FullOuterJoin:
                    Bind(join.Left);
                    _from.Append(join.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT OUTER JOIN ");
                    Bind(join.Right);
                    _from.Append(" ON ").Append(Expression(join.JoinCondition));
                    return Quote(name);
            }
            throw new NotSupportedException(expression.ExpressionKind.ToString());
        }

        private string Columns(DbExpression row)
        {
            var columns = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", ((DbNewInstanceExpression)row).Arguments.Select((a, i) => Expression(a) + " AS " + Quote(columns[i].Name)));
        }

        private string Expression(DbExpression expression)
        {
            switch (expression)
            {
                case DbPropertyExpression property:
                    // A column is named by the last binding on its path: Join2.Join1.Extent1.Id is Extent1's Id.
                    var names = new List<string>();
                    DbExpression instance = property;
                    for (; instance is DbPropertyExpression p; instance = p.Instance)
                        names.Insert(0, p.Property.Name);
                    names.Insert(0, ((DbVariableReferenceExpression)instance).VariableName);
                    return _aliases[names[names.Count - 2]] + "." + Quote(names[names.Count - 1]);
                case DbConstantExpression constant:
                    var name = "@c" + _command.Parameters.Count;
                    _command.Parameters.AddWithValue(name, constant.Value);
                    return name;
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbComparisonExpression comparison when comparison.ExpressionKind == DbExpressionKind.Equals:
                    return "(" + Expression(comparison.Left) + " = " + Expression(comparison.Right) + ")";
                case DbComparisonExpression comparison when comparison.ExpressionKind == DbExpressionKind.LessThanOrEquals:
                    return "(" + Expression(comparison.Left) + " <= " + Expression(comparison.Right) + ")";
            }
            throw new NotSupportedException(expression.ExpressionKind.ToString());
        }

        private static string Quote(string name)
        {
            return "`" + name + "`";
        }
    }
}
