/*
 * Appends one hosts mapping line unless an uncommented line already equals it, creating the hosts
 * file if it is absent, then reports success or the exception message and waits for a key.
 */
using System;
using System.IO;
using System.Text;

namespace 追加hosts映射
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string content = "203.0.113.10 webhost.example";
                string fileName = Environment.SystemDirectory + "\\drivers\\etc\\hosts";
                if (!File.Exists(fileName))
                {
                    using (StreamWriter write = new StreamWriter(fileName, false, Encoding.UTF8))
                    {
                        write.WriteLine();
                        write.WriteLine(content);
                    }
                }
                else
                {
                    //如果文件为只读属性则修改为正常属性
                    if (File.GetAttributes(fileName).ToString().IndexOf("ReadOnly") != -1)
                    {
                        // Clearing ReadOnly lets the later append open the file, but setting
                        // Normal also drops any other attributes.
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                    StreamReader sr = new StreamReader(fileName);
                    bool mappingExists = false;
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // A match needs the line not to start with '#' and its trimmed text to
                        // equal content exactly, so extra inner spaces or a trailing comment cause
                        // a duplicate append.
                        if (line.IndexOf("#") != 0 && line.Trim() == content)
                        {
                            mappingExists = true;
                            break;
                        }
                    }
                    // The reader must be closed before the writer reopens the same file.
                    sr.Close();
                    sr.Dispose();
                    //如果文件中不存在该映射则写入
                    if (!mappingExists)
                    {
                        using (StreamWriter write = new StreamWriter(fileName, true))
                        {
                            // The blank line keeps the entry on its own line when the file lacks a
                            // final newline.
                            write.WriteLine();
                            write.WriteLine(content);
                        }
                    }
                }
                Console.WriteLine("hosts文件的IP映射已完成，按任意键退出。");
                Console.WriteLine("请按任意键退出");
                Console.ReadKey();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("程序出错，出错原因为：\n{0}", ex.Message));
                Console.WriteLine("请按任意键退出");
                Console.ReadKey();
            }
        }
    }
}
