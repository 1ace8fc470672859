/*
 * Exception type that carries only a message, passed to the base Exception.
 */
using System;

public class MetisException : Exception {

    public MetisException(string msg) : base(msg) { }

}
