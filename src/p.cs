/*
 * Declares class p with no members.
 */
using UnityEngine;

class p {
}
