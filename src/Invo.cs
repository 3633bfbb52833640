using UnityEngine;
using UnityEngine.SceneManagement;

public class Invo : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }
}
