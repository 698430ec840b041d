/*
 * Subclass of ItemPackData that adds no members. PackageCard and PackageStoreItem cast to it.
 */
using UnityEngine;

public class PackageData : ItemPackData
{
}
