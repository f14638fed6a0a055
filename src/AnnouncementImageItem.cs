/*
 * Subclass of the announcement item that adds no members of its own.
 */
using UnityEngine;

public class AnnouncementImageItem : AnnouncementItem {
}
