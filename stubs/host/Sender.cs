// Stand-in for the trading platform's side of elum_pipe: reads task records, one a line, from
// the file named on the command line or else from standard input, and sends each as an ATData,
// keeping its connection until the input ends. The README gives the line format.
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using PerformanceCommon;

namespace Host
{
    static class Sender
    {
        static void Main(string[] args)
        {
            TextReader input = (args.Length > 0) ? new StreamReader(args[0]) : Console.In;
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "elum_pipe", PipeDirection.Out))
            {
                pipe.Connect();
                BinaryFormatter formatter = new BinaryFormatter();
                string line;
                int number = 0;
                while ((line = input.ReadLine()) != null)
                {
                    number++;
                    if (line.Trim().Length == 0)
                        continue;

                    ATData data;
                    try
                    {
                        data = Parse(line);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("line {0} skipped: {1}", number, e.Message);
                        continue;
                    }
                    formatter.Serialize(pipe, data);
                    pipe.Flush();
                }
            }
        }

        /// <summary>
        /// Key|Reason, then for an Update: Desktop|Workspace|App|AppIdentifier|Name|StrategyNames|
        /// AvgExecTime|MinExecTime|MaxExecTime|TotalExecTime|AvgCalls|MinCalls|MaxCalls|TotalCalls|Load
        /// </summary>
        private static ATData Parse(string line)
        {
            string[] fields = line.Split('|');
            ATData data = new ATData();
            data.Key = new Guid(fields[0]);
            data.Reason = (Reason)Enum.Parse(typeof(Reason), fields[1]);
            if (data.Reason == Reason.RemoveAt)
                return data;
            if (fields.Length != 17)
                throw new FormatException("17 fields expected, " + fields.Length + " found");

            data.Desktop = fields[2];
            data.Workspace = fields[3];
            data.App = fields[4];
            data.AppIdentifier = int.Parse(fields[5]);
            data.Name = fields[6];
            data.StrategyNames = fields[7];
            data.AvgExecTime = long.Parse(fields[8]);
            data.MinExecTime = long.Parse(fields[9]);
            data.MaxExecTime = long.Parse(fields[10]);
            data.TotalExecTime = long.Parse(fields[11]);
            data.AvgCalls = long.Parse(fields[12]);
            data.MinCalls = long.Parse(fields[13]);
            data.MaxCalls = long.Parse(fields[14]);
            data.TotalCalls = long.Parse(fields[15]);
            data.Load = double.Parse(fields[16], CultureInfo.InvariantCulture);
            return data;
        }
    }
}
