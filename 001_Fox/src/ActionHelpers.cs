using System;
using System.Collections;

namespace Fox
{
    /// <summary>
    /// An Action that's executed after processing and
    /// doing async operations.
    /// </summary>
    public delegate IEnumerator AsyncAction();
    /// <summary>
    /// An AsyncAction with one generic parameter
    /// </summary>
    /// <typeparam name="T1">Type of parameter</typeparam>
    /// <param name="param1">Parameter</param>
    public delegate IEnumerator AsyncAction<in T1>(T1 param1);
    /// <summary>
    /// An AsyncAction with two generic parameters
    /// </summary>
    /// <typeparam name="T1">Type of first parameter</typeparam>
    /// <typeparam name="T2">Type of second parameter</typeparam>
    /// <param name="param1">First Parameter</param>
    /// <param name="param2">Second Parameter</param>
    public delegate IEnumerator AsyncAction<in T1, in T2>(T1 param1, T2 param2);
    /// <summary>
    /// An AsyncAction with three generic parameters.
    /// </summary>
    /// <typeparam name="T1">Type of first parameter</typeparam>
    /// <typeparam name="T2">Type of second parameter</typeparam>
    /// <typeparam name="T3">Type of thrid parameter</typeparam>
    /// <param name="param1">First Parameter</param>
    /// <param name="param2">Second Parameter</param>
    /// <param name="param3">Third Paramter</param>
    public delegate IEnumerator AsyncAction<in T1, in T2, in T3>(T1 param1, T2 param2, T3 param3);
    /// <summary>
    /// An AsyncAction with four generic parameters
    /// </summary>
    /// <typeparam name="T1">Type of first parameter</typeparam>
    /// <typeparam name="T2">Type of second parameter</typeparam>
    /// <typeparam name="T3">Type of third parameter</typeparam>
    /// <typeparam name="T4">Type of fourth parameter</typeparam>
    /// <param name="param1">First Paramter</param>
    /// <param name="param2">Second Paramter</param>
    /// <param name="param3">Third Paramter</param>
    /// <param name="param4">Fourth Paramter</param>
    public delegate IEnumerator AsyncAction<in T1, in T2, in T3, in T4>(T1 param1, T2 param2, T3 param3, T4 param4);
}
