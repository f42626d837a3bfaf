/*
 * Scans the DLLs beside the executing assembly whose file names start with the trade mark prefix,
 * loads each one and collects its exported types that implement an interface matched by full name.
 * Files and types are scanned in parallel, so the shared result list is guarded by a lock and its
 * order can differ between runs. A file that fails to load is logged and skipped. A thread abort
 * yields null, and any other failure is wrapped in a dedicated exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Peldatro.ApplicationEnviroment;
using log4net;
using OEMResources;

namespace Peldatro.NVR
{
    public abstract class TypeLoader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TypeLoader));

        public static List<Type> GetInterfaceImplementsTypes(string interfaceName)
        {
            try
            {
                var types = new List<Type>();
                TypeFilter filter = TypeComparer;

                // Параллельно перебираем все dll из папки сборки, имя которых начинается с торговой марки.
                Parallel.ForEach(Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll"), name =>
                {
                    if (Path.GetFileName(name).StartsWith(Items.TradeMark + ".", StringComparison.InvariantCultureIgnoreCase)
                        && !name.ToLower().Contains(Items.TradeMark + ".setupsupport.dll"))  // Пропускаем некоторые
                    {
                        try
                        {
                            // The body may run on thread-pool threads, so the application culture
                            // is applied on each one before loading.
                            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                            Type[] xmlConfigTypes = Assembly.LoadFile(name).GetExportedTypes();
                            Parallel.ForEach(xmlConfigTypes, t =>
                            {
                                // interfaceName must be namespace-qualified, so a bare name such
                                // as "IAMNVR" matches nothing.
                                if (t.FindInterfaces(filter, interfaceName).Length > 0)
                                    lock (types)
                                        types.Add(t);
                            });
                        }
                        catch (Exception e)
                        {
                            log.Warn(string.Format(Messages.Log_GetExportedTypesError, name, e.Message));
                        }
                    }
                });

                return types;
            }
            catch (ThreadAbortException)
            {
                // Callers get null rather than a list when the scanning thread is aborted.
                return null;
            }
            catch (Exception e)
            {
                throw new GetInterfaceImplementsTypesException(interfaceName, e);
            }
        }

        /// <summary>
        /// Type.ToString gives the namespace-qualified name, e.g. "Peldatro.NVR.IAMNVR".
        /// </summary>
        private static bool TypeComparer(Type typeObj, object criteriaObj)
        {
            return typeObj.ToString() == criteriaObj.ToString();
        }
    }
}
