// Stands in for SQL Server, which loads the assembly and calls its routines: the first argument
// names a routine of UserDefinedFunctions or StoredProcedures, the others are its input parameters
// in order (NULL for SQL NULL). It calls the routine as SELECT or EXEC would and prints the return
// value and each OUTPUT parameter.
using System;
using System.Data.SqlTypes;
using System.Reflection;

public class Program
{
    public static void Main(string[] args)
    {
        MethodInfo routine = typeof(UserDefinedFunctions).GetMethod(args[0]) ?? typeof(StoredProcedures).GetMethod(args[0]);
        ParameterInfo[] parameters = routine.GetParameters();
        object[] values = new object[parameters.Length];
        int next = 1;
        foreach (ParameterInfo parameter in parameters)
        {
            if (parameter.IsOut)
            {
                continue;
            }
            string text = args[next++];
            Type type = parameter.ParameterType;
            if (text == "NULL")
            {
                values[parameter.Position] = type.GetField("Null").GetValue(null);
            }
            else if (type == typeof(SqlGuid))
            {
                values[parameter.Position] = SqlGuid.Parse(text);
            }
            else if (type == typeof(SqlBoolean))
            {
                values[parameter.Position] = SqlBoolean.Parse(text);
            }
            else
            {
                values[parameter.Position] = new SqlString(text);
            }
        }

        Console.WriteLine("return: " + routine.Invoke(null, values));
        foreach (ParameterInfo parameter in parameters)
        {
            if (parameter.IsOut)
            {
                Console.WriteLine("@" + parameter.Name + ": " + values[parameter.Position]);
            }
        }
        // Mono's RabbitMQ provider keeps pooled connections whose threads hold the process alive
        // after Main returns.
        Environment.Exit(0);
    }
}
