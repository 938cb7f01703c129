// Stand-in for the EntityFramework6.Npgsql provider, written for this project: provider services and command definitions.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using NpgsqlTypes;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static NpgsqlServices Instance { get; } = new NpgsqlServices();

        NpgsqlServices() { }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            if (commandTree == null) throw new ArgumentNullException(nameof(commandTree));
            var command = new NpgsqlCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            var npgsql = connection as NpgsqlConnection;
            if (npgsql != null && npgsql.State == System.Data.ConnectionState.Open)
                return npgsql.PostgreSqlVersion.Major.ToString();
            // A null, closed or non-Npgsql connection gives the fixed token "15" in this stub, and
            // an open one gives only the major version, whereas EntityFramework6.Npgsql reads the
            // version string from the server.
            return "15";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest(manifestToken ?? "15");
        }

        // Builds a typed parameter, so a null value still reaches the server with its type.
        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            return new NpgsqlParameter(name, NpgsqlDbTypeOf(type)) { Value = value ?? DBNull.Value };
        }

        internal static NpgsqlDbType NpgsqlDbTypeOf(TypeUsage type)
        {
            switch (KindOf(type))
            {
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                // Kinds other than these eight, such as Int16, Double or Byte, throw in this stub,
                // while EntityFramework6.Npgsql gives them parameter types too.
                default: throw new NotSupportedException("Parameter type " + type.EdmType.Name + " is not supported by this provider.");
            }
        }

        // The store type name used in CAST and in typed NULLs.
        internal static string StoreTypeName(TypeUsage type)
        {
            switch (KindOf(type))
            {
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: throw new NotSupportedException("Type " + type.EdmType.Name + " is not supported by this provider.");
            }
        }

        internal static PrimitiveTypeKind KindOf(TypeUsage type)
        {
            var primitive = type.EdmType as PrimitiveType;
            if (primitive == null) throw new NotSupportedException("Non-primitive type " + type.EdmType.FullName + " where a value is expected.");
            return primitive.PrimitiveTypeKind;
        }
    }
}
