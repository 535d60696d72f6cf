// Part of the SQL Server stand-in: rewrites the T-SQL that EF's SQL Server generator writes into SQLite's dialect.
using System.Collections.Generic;
using System.Text;

namespace SqliteEf
{
    internal static class TsqlPrepis
    {
        /// <summary>
        /// One pass that copies string literals and [names] unchanged and tracks parentheses, so that a
        /// SELECT TOP (n) becomes LIMIT n at the end of the same parenthesis level.
        /// </summary>
        public static string Prepis(string tsql)
        {
            var sql = new StringBuilder();
            var limity = new Stack<string>();
            limity.Push(null);
            var poZmene = false;
            var i = 0;
            while (i < tsql.Length)
            {
                var c = tsql[i];
                if (c == '\'')
                {
                    var konec = i + 1;
                    while (konec < tsql.Length && (tsql[konec] != '\'' || (konec + 1 < tsql.Length && tsql[konec + 1] == '\'')))
                        konec += tsql[konec] == '\'' ? 2 : 1;
                    sql.Append(tsql, i, konec + 1 - i);
                    i = konec + 1;
                }
                else if (c == '[')
                {
                    var konec = tsql.IndexOf(']', i);
                    var jmeno = tsql.Substring(i, konec + 1 - i);
                    i = konec + 1;
                    if (jmeno == "[dbo]" && i < tsql.Length && tsql[i] == '.') i++;
                    else sql.Append(jmeno);
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    var konec = i;
                    while (konec < tsql.Length && (char.IsLetterOrDigit(tsql[konec]) || tsql[konec] == '_' || tsql[konec] == '@')) konec++;
                    var slovo = tsql.Substring(i, konec - i);
                    i = konec;
                    switch (slovo.ToUpperInvariant())
                    {
                        case "N": if (i < tsql.Length && tsql[i] == '\'') slovo = ""; break;
                        // changes() counts only rows changed by the last INSERT, UPDATE or DELETE,
                        // unlike @@ROWCOUNT, which also counts the rows a SELECT returned.
                        case "@@ROWCOUNT": slovo = "changes()"; break;
                        case "SCOPE_IDENTITY": slovo = "last_insert_rowid"; break;
                        // SQLite's length counts trailing spaces, unlike LEN in SQL Server, which
                        // leaves them out.
                        case "LEN": slovo = "length"; break;
                        case "INSERT": slovo = "INSERT INTO"; poZmene = limity.Count == 1; break;
                        case "DELETE": slovo = "DELETE FROM"; poZmene = limity.Count == 1; break;
                        case "UPDATE": poZmene = limity.Count == 1; break;
                        case "SELECT":
                            if (poZmene && limity.Count == 1)
                            {
                                sql.Append(";\n");
                                poZmene = false;
                            }
                            i = PreskocTop(tsql, i, limity);
                            break;
                    }
                    sql.Append(slovo);
                }
                else if (c == '(' && string.Compare(tsql, i, "(max)", 0, 5, true) == 0)
                {
                    i += 5;
                }
                else if (c == '(')
                {
                    limity.Push(null);
                    sql.Append(c);
                    i++;
                }
                else if (c == ')')
                {
                    var limit = limity.Pop();
                    if (limit != null) sql.Append(" LIMIT ").Append(limit);
                    sql.Append(c);
                    i++;
                }
                else
                {
                    sql.Append(c);
                    i++;
                }
            }
            if (limity.Peek() != null) sql.Append(" LIMIT ").Append(limity.Peek());
            return sql.ToString();
        }

        /// <summary>Drops " TOP (n)" after SELECT and keeps n for the end of this level.</summary>
        private static int PreskocTop(string tsql, int i, Stack<string> limity)
        {
            var zbytek = tsql.Substring(i).TrimStart();
            if (!zbytek.StartsWith("TOP (")) return i;
            var konec = zbytek.IndexOf(')');
            limity.Pop();
            limity.Push(zbytek.Substring(5, konec - 5).Trim());
            return tsql.Length - zbytek.Length + konec + 1;
        }
    }
}
