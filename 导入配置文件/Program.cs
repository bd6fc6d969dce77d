/*
 * Unpacks files stored as rows of an embedded XML table into a folder under the user's
 * application-data directory. A file is written when it is missing, or when the row's modification
 * time is newer than the file's.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Data;
namespace 导入配置文件
{
    class Program
    {
        static void Main(string[] args)
        {
           var user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Excel催化剂");

           var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("导入配置文件.配置文件包.xml");

           var dt = new DataTable();
           dt.ReadXml(s);
           foreach (var row in dt.Rows.Cast<DataRow>())
           {
               // Leading backslashes are trimmed because Path.Combine would otherwise treat the
               // folder as rooted and discard the user directory.
               var path = Path.Combine(user, row.Field<string>("文件夹").TrimStart('\\'), row.Field<string>("文件名"));
               if (File.Exists(path))
               {
                   var updateTime = DateTimeOffset.Parse(row["文件修改时间"].ToString());
                   var filetime = new DateTimeOffset(File.GetLastWriteTimeUtc(path));
                   // Both values are instants, so the comparison holds regardless of the local
                   // time zone.
                   if (updateTime > filetime)
                   {
                       File.WriteAllBytes(path, row.Field<byte[]>("文件内容"));//标准时区，使用UTC时间
                   }
               }else
               {
                   // WriteAllBytes does not create folders, so a missing one is created first.
                   if (!Directory.Exists(Path.GetDirectoryName(path)))
                   {
                       Directory.CreateDirectory(Path.GetDirectoryName(path));
                   }

                   File.WriteAllBytes(path, row.Field<byte[]>("文件内容"));
               }
           }
        }
    }
}
