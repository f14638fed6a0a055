/*
 * Declares an empty class with no members.
 */
using UnityEngine;
using ZaldeTia;

public class MstBusinessRequests {

}
