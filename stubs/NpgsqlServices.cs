// Stand-in for the EF6 provider for PostgreSQL (not served by the registry): the query, save and migration shapes this project uses, run through Npgsql.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Common = System.Data.Common;

namespace Npgsql;

public class NpgsqlServices : DbProviderServices
{
    public static readonly NpgsqlServices Instance = new();

    /// <summary>
    /// Always answers "15" without using the connection, unlike the real provider, which takes the
    /// token from the server's version.
    /// </summary>
    protected override string GetDbProviderManifestToken(Common.DbConnection connection) => "15";

    protected override DbProviderManifest GetDbProviderManifest(string token) => new Manifest();

    protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree)
    {
        var command = new NpgsqlCommand();
        foreach (var p in tree.Parameters)
            command.Parameters.Add(new NpgsqlParameter { ParameterName = p.Key, DataTypeName = Sql.Store(p.Value) });
        command.CommandText = new Sql(command).Tree(tree);
        return CreateCommandDefinition(command);
    }

    protected override bool DbDatabaseExists(Common.DbConnection connection, int? timeout, StoreItemCollection items)
    {
        using var probe = new NpgsqlConnection(connection.ConnectionString);
        try
        {
            probe.Open();
            return true;
        }
        catch (PostgresException e) when (e.SqlState == "3D000")
        {
            return false;
        }
    }
}

class Manifest : DbXmlEnabledProviderManifest
{
    /// <summary>
    /// Declares only eight store types, each mapped to one EDM primitive with fixed facets. The
    /// real provider manifest lists many more PostgreSQL types, so any other primitive kind throws
    /// here.
    /// </summary>
    const string Xml = """
<ProviderManifest Namespace="Npgsql" xmlns="http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"><Types>
<Type Name="int2" PrimitiveTypeKind="Int16"/><Type Name="int4" PrimitiveTypeKind="Int32"/><Type Name="int8" PrimitiveTypeKind="Int64"/>
<Type Name="float8" PrimitiveTypeKind="Double"/><Type Name="bool" PrimitiveTypeKind="Boolean"/>
<Type Name="timestamp" PrimitiveTypeKind="DateTime"><FacetDescriptions><Precision Minimum="6" Maximum="6" DefaultValue="6" Constant="true"/></FacetDescriptions></Type>
<Type Name="text" PrimitiveTypeKind="String"><FacetDescriptions><MaxLength DefaultValue="1073741823" Constant="true"/><Unicode DefaultValue="true" Constant="true"/><FixedLength DefaultValue="false" Constant="true"/></FacetDescriptions></Type>
<Type Name="bytea" PrimitiveTypeKind="Binary"><FacetDescriptions><MaxLength DefaultValue="1073741823" Constant="true"/><FixedLength DefaultValue="false" Constant="true"/></FacetDescriptions></Type>
</Types></ProviderManifest>
""";

    public Manifest() : base(XmlReader.Create(new StringReader(Xml)))
    {
    }

    /// <summary>
    /// Gives null for every information type, whereas the real manifest returns its store schema
    /// definition and mapping readers.
    /// </summary>
    protected override XmlReader GetDbInformation(string informationType) => null;

    public override TypeUsage GetEdmType(TypeUsage storeType) =>
        TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));

    public override TypeUsage GetStoreType(TypeUsage edmType) =>
        TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().Single(t => t.Name == Sql.Store(edmType)));
}

public class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
{
    public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> operations, string token) =>
        operations.Select(o => new MigrationStatement { Sql = Generate(o) }).ToList();

    /// <summary>
    /// Turns only the listed operations into SQL and throws NotSupportedException for any other,
    /// such as renames or SQL operations, which the real generator handles.
    /// </summary>
    static string Generate(MigrationOperation operation) => operation switch
    {
        CreateTableOperation t => $"CREATE SCHEMA IF NOT EXISTS {Sql.Quote(t.Name.Split('.')[0])}; CREATE TABLE {Sql.Name(t.Name)} ("
            + string.Join(", ", t.Columns.Select(Column)) + $", PRIMARY KEY ({Sql.List(t.PrimaryKey.Columns)}))",
        AddColumnOperation a => $"ALTER TABLE {Sql.Name(a.Table)} ADD {Column(a.Column)}",
        DropColumnOperation d => $"ALTER TABLE {Sql.Name(d.Table)} DROP COLUMN {Sql.Quote(d.Name)}",
        AddForeignKeyOperation f => $"ALTER TABLE {Sql.Name(f.DependentTable)} ADD CONSTRAINT {Sql.Quote(f.Name)} FOREIGN KEY ({Sql.List(f.DependentColumns)}) REFERENCES {Sql.Name(f.PrincipalTable)} ({Sql.List(f.PrincipalColumns)})"
            + (f.CascadeDelete ? " ON DELETE CASCADE" : ""),
        DropForeignKeyOperation f => $"ALTER TABLE {Sql.Name(f.DependentTable)} DROP CONSTRAINT {Sql.Quote(f.Name)}",
        CreateIndexOperation i => $"CREATE {(i.IsUnique ? "UNIQUE " : "")}INDEX {Sql.Quote(i.Name)} ON {Sql.Name(i.Table)} ({Sql.List(i.Columns)})",
        DropIndexOperation i => $"DROP INDEX {Sql.Quote(i.Table.Split('.')[0])}.{Sql.Quote(i.Name)}",
        DropTableOperation t => $"DROP TABLE {Sql.Name(t.Name)}",
        HistoryOperation h => string.Join("; ", h.CommandTrees.Select(new Sql(null).Tree)),
        _ => throw new NotSupportedException(operation.GetType().Name)
    };

    static string Column(ColumnModel c) =>
        $"{Sql.Quote(c.Name)} {(c.IsIdentity && c.Type == PrimitiveTypeKind.Int64 ? "bigserial" : Sql.Store(c.Type))}{(c.IsNullable == false ? " NOT NULL" : "")}";
}

class Sql(NpgsqlCommand command)
{
    readonly Dictionary<string, string> alias = new();

    public static string Store(PrimitiveTypeKind kind) => kind switch
    {
        PrimitiveTypeKind.Int16 => "int2",
        PrimitiveTypeKind.Int32 => "int4",
        PrimitiveTypeKind.Int64 => "int8",
        PrimitiveTypeKind.Double => "float8",
        PrimitiveTypeKind.Boolean => "bool",
        PrimitiveTypeKind.DateTime => "timestamp",
        PrimitiveTypeKind.String => "text",
        PrimitiveTypeKind.Binary => "bytea",
        _ => throw new NotSupportedException(kind.ToString())
    };

    public static string Store(TypeUsage type) => Store(((PrimitiveType)type.EdmType).PrimitiveTypeKind);

    public static string Quote(string name) => $"\"{name}\"";

    public static string Name(string name) => string.Join(".", name.Split('.').Select(Quote));

    public static string List(IEnumerable<string> names) => string.Join(", ", names.Select(Quote));

    static string Table(DbScanExpression s) => Name(s.Target.Schema + "." + s.Target.Table);

    public string Tree(DbCommandTree tree) => tree switch
    {
        DbQueryCommandTree q => Select(q.Query),
        DbInsertCommandTree i => $"INSERT INTO {From(i.Target)} ({string.Join(", ", i.SetClauses.Select(Column))}) VALUES ("
            + string.Join(", ", i.SetClauses.Select(s => Scalar(((DbSetClause)s).Value))) + ")" + Returning(i.Returning),
        DbUpdateCommandTree u => $"UPDATE {From(u.Target)} SET "
            + string.Join(", ", u.SetClauses.Select(s => $"{Column(s)} = {Scalar(((DbSetClause)s).Value)}"))
            + $" WHERE {Scalar(u.Predicate)}" + Returning(u.Returning),
        DbDeleteCommandTree d => $"DELETE FROM {From(d.Target)} WHERE {Scalar(d.Predicate)}",
        _ => throw new NotSupportedException(tree.GetType().Name)
    };

    static string Column(DbModificationClause s) => Quote(((DbPropertyExpression)((DbSetClause)s).Property).Property.Name);

    string Returning(DbExpression returning) => returning == null ? "" : " RETURNING " + Columns(returning);

    string From(DbExpressionBinding b) => From(b.Expression, b.VariableName);

    string From(DbExpression e, string name) => (e is DbScanExpression s ? Table(s) : $"({Select(e)})") + " AS " + Quote(name);

    string Columns(DbExpression e) => e is DbNewInstanceExpression n && n.ResultType.EdmType is RowType r
        ? string.Join(", ", n.Arguments.Select((a, i) => $"{Scalar(a)} AS {Quote(r.Properties[i].Name)}"))
        : $"{Scalar(e)} AS \"X\"";

    string Order(DbSortExpression s) => string.Join(", ", s.SortOrder.Select(k => Scalar(k.Expression) + (k.Ascending ? "" : " DESC")));

    string Select(DbExpression e)
    {
        switch (e)
        {
            case DbScanExpression s:
                return "SELECT * FROM " + Table(s);
            case DbFilterExpression f:
                return $"SELECT * FROM {From(f.Input)} WHERE {Scalar(f.Predicate)}";
            case DbProjectExpression p when p.Input.Expression is DbSortExpression s:
                alias[p.Input.VariableName] = s.Input.VariableName;
                return $"SELECT {Columns(p.Projection)} FROM {From(s.Input)} ORDER BY {Order(s)}";
            case DbProjectExpression p:
                return $"SELECT {Columns(p.Projection)} FROM {From(p.Input)}";
            case DbSortExpression s:
                return $"SELECT * FROM {From(s.Input)} ORDER BY {Order(s)}";
            case DbLimitExpression l:
                return $"{Select(l.Argument)} LIMIT {Scalar(l.Limit)}";
            case DbGroupByExpression g:
                alias[g.Input.GroupVariableName] = g.Input.VariableName;
                var row = (RowType)((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType;
                return "SELECT " + string.Join(", ", g.Aggregates.Select((a, i) =>
                    $"CAST({((DbFunctionAggregate)a).Function.Name.ToUpperInvariant()}({string.Join(", ", a.Arguments.Select(Scalar))}) AS {Store(a.ResultType)}) AS {Quote(row.Properties[i].Name)}"))
                    + " FROM " + From(g.Input.Expression, g.Input.VariableName);
            case DbNewInstanceExpression n:
                return $"SELECT {Columns(n.Arguments[0])}";
        }
        throw new NotSupportedException(e.ExpressionKind.ToString());
    }

    /// <summary>
    /// Translates only the expression kinds listed, and any other throws NotSupportedException; the
    /// real provider's SQL generator covers far more of the EF command tree.
    /// </summary>
    string Scalar(DbExpression e) => e switch
    {
        DbPropertyExpression p => $"{Scalar(p.Instance)}.{Quote(p.Property.Name)}",
        DbVariableReferenceExpression v => Quote(alias.GetValueOrDefault(v.VariableName, v.VariableName)),
        DbConstantExpression c => Value(c.Value, c.ResultType),
        DbNullExpression n => Value(DBNull.Value, n.ResultType),
        DbParameterReferenceExpression p => "@" + p.ParameterName,
        DbCastExpression c => $"CAST({Scalar(c.Argument)} AS {Store(c.ResultType)})",
        DbComparisonExpression c => $"({Scalar(c.Left)} {(c.ExpressionKind == DbExpressionKind.Equals ? "=" : ">")} {Scalar(c.Right)})",
        DbAndExpression a => $"({Scalar(a.Left)} AND {Scalar(a.Right)})",
        DbOrExpression o => $"({Scalar(o.Left)} OR {Scalar(o.Right)})",
        DbNotExpression n => $"(NOT {Scalar(n.Argument)})",
        DbIsNullExpression n => $"({Scalar(n.Argument)} IS NULL)",
        DbIsEmptyExpression i => $"(NOT EXISTS ({Select(i.Argument)}))",
        DbCaseExpression c => "(CASE" + string.Concat(c.When.Select((w, i) => $" WHEN {Scalar(w)} THEN {Scalar(c.Then[i])}")) + $" ELSE {Scalar(c.Else)} END)",
        DbFunctionExpression f => $"{f.Function.Name.ToUpperInvariant()}({string.Join(", ", f.Arguments.Select(Scalar))})",
        DbArithmeticExpression a => $"({Scalar(a.Arguments[0])} {(a.ExpressionKind == DbExpressionKind.Plus ? "+" : "-")} {Scalar(a.Arguments[1])})",
        _ => throw new NotSupportedException(e.ExpressionKind.ToString())
    };

    string Value(object value, TypeUsage type)
    {
        if (command == null)
            return value switch
            {
                DBNull => "NULL",
                string s => $"'{s.Replace("'", "''")}'",
                byte[] b => $"'\\x{Convert.ToHexString(b)}'::bytea",
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
        var name = "@p" + command.Parameters.Count;
        command.Parameters.Add(new NpgsqlParameter(name, value) { DataTypeName = Store(type) });
        return name;
    }
}
