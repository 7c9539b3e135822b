using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public static class JalvirelCompilerUtils
{
    static bool isSetup = false;
    static Type _OVRPlayerControllerType;
    static Type _OVRCameraRigType;
    static Type _JalvirelSimpleFPCType;

    static void SetupTypeReferences()
    {
        
        try
        {
            _OVRPlayerControllerType = Type.GetType("OVRPlayerController");
            _OVRCameraRigType = Type.GetType("OVRCameraRig");
            _JalvirelSimpleFPCType = Type.GetType("Jalvirel.JalvirelSimpleFPC");
        }
        catch(Exception e)
        {
            Jalvirel.JalvirelDebug.LogException(e, "Exception when looking for OVR types - Please contact the developers.");
        }
        finally
        {
            isSetup = true;
        }
    }

    public static Type OVRPlayerControllerType
    {
        get
        {
            if(!isSetup)
                SetupTypeReferences();
            return _OVRPlayerControllerType;
        }
    }

    public static Type OVRCameraRigType
    {
        get
        {
            if(!isSetup)
                SetupTypeReferences();
            return _OVRCameraRigType;
        }
    }

    public static Type JalvirelSimpleFPCType
    {
        get
        {
            if(!isSetup)
                SetupTypeReferences();
            return _JalvirelSimpleFPCType;
        }
    }

    /// <summary>
    /// Gets all classes that implement interface.
    /// </summary>
    /// <returns>The all classes that implement interface.</returns>
    /// <param name="interfaceType">Type of interface.</param>
    public static IEnumerable<Type> GetAllClassesThatImplementInterface(Type interfaceType)
    {
        var domain = System.AppDomain.CurrentDomain;

        var classes = from type in domain.GetAssemblies().SelectMany(s => s.GetTypes())
                      where interfaceType.IsAssignableFrom(type) && type.IsClass && !type.IsAbstract
                      select type;

        return classes;
    }

    /// <summary>
    /// Gets all classes that extend baseClass.
    /// </summary>
    /// <returns>The all child classes of class.</returns>
    /// <param name="baseClass">Base class.</param>
    public static IEnumerable<Type> GetAllChildClassesOfClass(Type baseClass)
    {
        return Assembly.GetAssembly(baseClass).GetTypes()
            .Where(t => t.IsSubclassOf(baseClass));
    }
}
