/*
 * Stores one public ELanguage value on a Unity scene object.
 */
using CIGEnums;
using UnityEngine;

public class LanguageItem : MonoBehaviour
{
    public ELanguage language;
   
}
