// Stand-in for the EntityFramework6.Npgsql provider, written for this project: the provider manifest (store types of the SSDL).
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace Npgsql
{
    internal sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        const string ManifestXml =
@"<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""uuid"" PrimitiveTypeKind=""Guid"" />
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""numeric"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""1000"" DefaultValue=""28"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""1000"" DefaultValue=""0"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""bytea"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        public string Token { get; }

        public NpgsqlProviderManifest(string token) : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
            Token = token;
        }

        // Database first only: no store schema definition or mapping for reverse engineering.
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException("GetDbInformation(" + informationType + ") is not supported: this provider works database first only.");
        }

        public override bool SupportsInExpression() { return true; }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (name)
            {
                case "int4": case "int8": case "bool": case "uuid":
                    return TypeUsage.CreateDefaultTypeUsage(edm);
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "timestamp":
                    return TypeUsage.CreateDateTimeTypeUsage(edm, (byte?)IntFacet(storeType, PrecisionFacetName));
                case "numeric":
                    var precision = IntFacet(storeType, PrecisionFacetName);
                    var scale = IntFacet(storeType, ScaleFacetName);
                    return precision.HasValue ? TypeUsage.CreateDecimalTypeUsage(edm, (byte)precision.Value, (byte)(scale ?? 0)) : TypeUsage.CreateDecimalTypeUsage(edm);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                default:
                    // Store types other than the eight listed, such as int2, float8 or varchar,
                    // throw in this stub, unlike EntityFramework6.Npgsql, whose manifest maps many
                    // more PostgreSQL types.
                    throw new NotSupportedException("Store type " + name + " is not supported by this provider.");
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(Store("text"), true, false);
                case PrimitiveTypeKind.Decimal:
                    var precision = IntFacet(edmType, PrecisionFacetName);
                    var scale = IntFacet(edmType, ScaleFacetName);
                    return precision.HasValue
                        ? TypeUsage.CreateDecimalTypeUsage(Store("numeric"), (byte)precision.Value, (byte)(scale ?? 0))
                        : TypeUsage.CreateDecimalTypeUsage(Store("numeric"));
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(Store("timestamp"), (byte?)IntFacet(edmType, PrecisionFacetName));
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(Store("bytea"), false);
                default:
                    // Other kinds, such as Int16, Double or DateTimeOffset, reach StoreTypeName
                    // and throw in this stub, unlike EntityFramework6.Npgsql, which gives them
                    // PostgreSQL store types.
                    return TypeUsage.CreateDefaultTypeUsage(Store(NpgsqlServices.StoreTypeName(edmType)));
            }
        }

        PrimitiveType Store(string name) { return StoreTypeNameToStorePrimitiveType[name]; }

        // A facet's value when it is set and bounded; null otherwise.
        static int? IntFacet(TypeUsage type, string facetName)
        {
            Facet facet;
            if (type.Facets.TryGetValue(facetName, false, out facet) && facet.Value != null && !facet.IsUnbounded)
                return Convert.ToInt32(facet.Value);
            return null;
        }
    }
}
