/*
 * Loads an assembly from its file at run time and creates an instance of one of its classes
 * through the public parameterless constructor. It then calls the named method with the given
 * arguments and returns the result. The method is picked by the arguments' runtime types.
 */
using System;
using System.Reflection;

namespace RalleTra.Utils
{
    public static class AssemblyReflection
    {
        public static object Process(String AssemblyName, String className, String methodName, object[] parameterForTheMethod)
        {
            object returnValue = null;
            MethodInfo mi = null;
            ConstructorInfo ci = null;
            Object InvokeClass = null;
            Type classType = null;
            Type[] parameterTypeForTheMethod;//Parameterobjekte in Type Objekt umwandeln.
            int count = 0;


            try
            {
                // The file is AssemblyName plus ".dll", and the type is looked up as
                // AssemblyName.className, so the class must sit in a namespace named like the
                // assembly. An unknown type yields null and fails at the method lookup.
                classType = System.Reflection.Assembly.LoadFrom(AssemblyName + ".dll").GetType(AssemblyName + "." + className);

                //Parameter konvertieren
                parameterTypeForTheMethod = new Type[parameterForTheMethod.GetUpperBound(0) + 1];
                foreach (object tmp in parameterForTheMethod)
                {
                    if (tmp != null)
                        parameterTypeForTheMethod[count] = tmp.GetType();

                    count++;
                }
                // A null argument has no type, so the method is then found by its name alone.
                mi = Array.IndexOf(parameterTypeForTheMethod, null) >= 0 ? classType.GetMethod(methodName) : classType.GetMethod(methodName, parameterTypeForTheMethod);
                ci = classType.GetConstructor(Type.EmptyTypes);
                InvokeClass = ci.Invoke(null);
                // Exceptions thrown inside the called method arrive wrapped in a
                // TargetInvocationException.
                returnValue = mi.Invoke(InvokeClass, parameterForTheMethod);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                mi = null;
                ci = null;
                InvokeClass = null;
                classType = null;
                parameterTypeForTheMethod = null;
            }
            return returnValue;
        }
    }
}
