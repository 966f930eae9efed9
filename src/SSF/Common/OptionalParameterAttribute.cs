/*
 * Marks a property that ParseParams may find missing without logging.
 */
using System;

namespace IXVEVO.SSF.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class OptionalParameterAttribute : Attribute
    {
        
    }
}
