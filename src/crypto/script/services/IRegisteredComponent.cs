/*
 * Contract for a component that reports the base class type it is registered under.
 */
using System;

public interface IRegisteredComponent
{
    Type GetRegisteredComponentBaseClassType();
}
