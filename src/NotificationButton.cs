/*
 * Holds a NotificationType on a scene object; Start and Update are empty.
 */
using CIGEnums;
using UnityEngine;
using UnityEngine.Events;

public class NotificationButton : MonoBehaviour
{
  public NotificationType notificationType;
  
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
