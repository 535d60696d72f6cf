// Part of the SQL Server stand-in: writes the migrations' schema operations as SQLite statements. Foreign keys are
// not created (SQLite would not enforce them anyway); index names get their table's name, since SQLite's are global.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;

namespace SqliteEf
{
    internal sealed class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            return migrationOperations.Select(Sql).Where(s => s != null).Select(s => new MigrationStatement { Sql = s }).ToList();
        }

        private string Sql(MigrationOperation operace)
        {
            var tabulka = operace as CreateTableOperation;
            if (tabulka != null)
            {
                var sloupce = tabulka.Columns.Select(c => Sloupec(c, tabulka.PrimaryKey.Columns.Count == 1 && c.IsIdentity)).ToList();
                if (!tabulka.Columns.Any(c => c.IsIdentity))
                    sloupce.Add("PRIMARY KEY (" + string.Join(", ", tabulka.PrimaryKey.Columns.Select(Jmeno)) + ")");
                return "CREATE TABLE " + Jmeno(tabulka.Name) + " (" + string.Join(", ", sloupce) + ")";
            }
            var index = operace as CreateIndexOperation;
            if (index != null)
                return "CREATE " + (index.IsUnique ? "UNIQUE " : "") + "INDEX " + JmenoIndexu(index.Table, index.Name)
                    + " ON " + Jmeno(index.Table) + " (" + string.Join(", ", index.Columns.Select(Jmeno)) + ")";
            var dropIndex = operace as DropIndexOperation;
            if (dropIndex != null) return "DROP INDEX " + JmenoIndexu(dropIndex.Table, dropIndex.Name);
            var addColumn = operace as AddColumnOperation;
            if (addColumn != null) return "ALTER TABLE " + Jmeno(addColumn.Table) + " ADD COLUMN " + Sloupec(addColumn.Column, false);
            var dropColumn = operace as DropColumnOperation;
            if (dropColumn != null) return "ALTER TABLE " + Jmeno(dropColumn.Table) + " DROP COLUMN " + Jmeno(dropColumn.Name);
            var renameColumn = operace as RenameColumnOperation;
            if (renameColumn != null)
                return "ALTER TABLE " + Jmeno(renameColumn.Table) + " RENAME COLUMN " + Jmeno(renameColumn.Name) + " TO " + Jmeno(renameColumn.NewName);
            var dropTable = operace as DropTableOperation;
            if (dropTable != null) return "DROP TABLE " + Jmeno(dropTable.Name);
            var historie = operace as HistoryOperation;
            if (historie != null) return string.Join(";\n", historie.CommandTrees.Select(HistorieSql));
            if (operace is AddForeignKeyOperation || operace is DropForeignKeyOperation) return null;
            // Any other operation, such as AlterColumnOperation, RenameTableOperation or
            // SqlOperation, throws here, while EF's SQL Server generator writes statements for
            // them.
            throw new NotSupportedException(operace.GetType().Name);
        }

        /// <summary>SQL Server's type names are kept, so that Mono.Data.Sqlite reads the values back as the same types.</summary>
        private static string Sloupec(ColumnModel sloupec, bool identita)
        {
            if (identita) return Jmeno(sloupec.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
            string typ, vychozi;
            switch (sloupec.Type)
            {
                case PrimitiveTypeKind.String: typ = "nvarchar"; vychozi = "''"; break;
                case PrimitiveTypeKind.Binary: typ = "varbinary"; vychozi = "X''"; break;
                case PrimitiveTypeKind.Boolean: typ = "bit"; vychozi = "0"; break;
                case PrimitiveTypeKind.Double: typ = "float"; vychozi = "0"; break;
                case PrimitiveTypeKind.DateTime: typ = "datetime"; vychozi = "'1900-01-01 00:00:00'"; break;
                case PrimitiveTypeKind.Int32: typ = "int"; vychozi = "0"; break;
                default: throw new NotSupportedException(sloupec.Type.ToString());
            }
            // The column's DefaultValue and DefaultValueSql are ignored. Each NOT NULL column gets
            // the fixed default chosen above, whereas EF's SQL Server generator writes the
            // migration's own default.
            var nullable = sloupec.IsNullable != false;
            return Jmeno(sloupec.Name) + " " + typ + (sloupec.MaxLength.HasValue ? "(" + sloupec.MaxLength + ")" : "")
                + (sloupec.Type == PrimitiveTypeKind.String ? " COLLATE " + RazeniSqlServeru.Jmeno : "")
                + (nullable ? "" : " NOT NULL DEFAULT " + vychozi);
        }

        /// <summary>The history table's rows, written with their values in the statement.</summary>
        private static string HistorieSql(DbModificationCommandTree strom)
        {
            var vlozeni = (DbInsertCommandTree)strom;
            var tabulka = ((DbScanExpression)strom.Target.Expression).Target.Table;
            var prirazeni = vlozeni.SetClauses.Cast<DbSetClause>().ToList();
            return "INSERT INTO " + Jmeno(tabulka)
                + " (" + string.Join(", ", prirazeni.Select(p => Jmeno(((DbPropertyExpression)p.Property).Property.Name))) + ")"
                + " VALUES (" + string.Join(", ", prirazeni.Select(p => Hodnota(((DbConstantExpression)p.Value).Value))) + ")";
        }

        private static string Hodnota(object hodnota)
        {
            var bajty = hodnota as byte[];
            if (bajty != null) return "X'" + BitConverter.ToString(bajty).Replace("-", "") + "'";
            return "'" + hodnota.ToString().Replace("'", "''") + "'";
        }

        private static string JmenoIndexu(string tabulka, string index)
        {
            return Jmeno(tabulka.Replace("dbo.", "") + "_" + index);
        }

        private static string Jmeno(string jmeno)
        {
            return "[" + jmeno.Replace("dbo.", "") + "]";
        }
    }
}
