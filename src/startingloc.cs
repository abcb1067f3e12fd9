/*
 * Component with a single private GameObject field and no methods.
 */
using UnityEngine;

public class startingloc : MonoBehaviour
{

    private GameObject ground;
}
