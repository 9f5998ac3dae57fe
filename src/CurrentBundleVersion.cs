/*
 * Holds a fixed build version string as a static read-only value.
 */
using UnityEngine;

public static class CurrentBundleVersion
{
    public static readonly string version = "0.9.1.28";
}
