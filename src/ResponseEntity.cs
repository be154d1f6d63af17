/*
 * Serializable response record: a status string plus a string parameter array.
 */
using System;

[Serializable]
public class ResponseEntity
{
    public string status;
    public string[] parameters;
}
