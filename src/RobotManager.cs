/*
 * Polls a local HTTP server and mirrors a stepped simulation in the scene. Start launches
 * GetSingleLocation, which loops with no exit condition. On each pass it waits 0.2 seconds,
 * derives record ids from actualStep, and uses CreateGetRequest to build five robot and fifteen
 * box GET requests, sending them one after another. If all of them succeed, it deserializes the
 * JSON bodies into StatusRobot and StatusBox, moves each assigned object to its coordinates, and
 * recolours each robot by its cargo value. actualStep is the only state carried between passes,
 * and it advances once per pass whether or not the step was applied.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// MonoBehaviour whose inspector-assigned robot and box objects are repositioned from server data;
/// every one of the twenty fields must be assigned, and each robot needs a Renderer, since the
/// update code dereferences them without any null check.
/// </summary>
public class RobotManager : MonoBehaviour
{
    // Objects moved to the coordinates received from the server
    [SerializeField] GameObject robot1, robot2, robot3, robot4, robot5,
                                box1, box2, box3, box4, box5, box6, box7, box8, box9,
                                box10, box11, box12, box13, box14, box15; 

    // variables for the control of our program
    int actualStep = 0;



    /// <summary>
    /// Clase de tipo StatusBox para mapear los datos JSON obtenidos 
    /// mediante los endpoints. Cuando se realiza un parseo, se obtiene una variable de
    /// este tipo con los datos separados en las variables ya declaradas.
    /// </summary>
    public class StatusBox
    {
        /// <summary>
        /// Horizontal coordinate held as text; it is parsed with the invariant culture and placed
        /// on the Unity x axis.
        /// </summary>
        public string x_cor { get; set; }
        /// <summary>
        /// Second ground coordinate held as text; it becomes the Unity z position, not y, because
        /// height is taken from this component's own transform instead.
        /// </summary>
        public string y_cor { get; set; }
        public string binded { get; set; }

        public string mensaje { get; set; }
    }

    /// <summary>
    /// Clase de tipo StatusRobot para mapear los datos JSON obtenidos 
    /// mediante los endpoints. Cuando se realiza un parseo, se obtiene una variable de
    /// este tipo con los datos separados en las variables ya declaradas.
    /// </summary>
    public class StatusRobot
    {
        /// <summary>
        /// Compared against the exact text "False" to choose the robot colour; any other value,
        /// including "false" or a field left null because the JSON lacked it, selects the second
        /// colour.
        /// </summary>
        public string cargo { get; set; }
        public string x_cor { get; set; }
        public string y_cor { get; set; }
        public string unique_id { get; set; }

        public string mensaje { get; set; }
    }

    /// <summary>
    ///  Método de inicio del programa. Este método se ejecuta una sola vez
    ///  para poner en funcionamiento la coroutine llamada GetSingleLocation. 
    /// </summary>
    void Start() 
    {
        // Started once here; from then on the coroutine drives every scene update, so nothing
        // needs to happen per frame in Update.
        StartCoroutine(GetSingleLocation());
    }

    void Update()
    {
    }

    /// <summary>
    /// The member names are passed through ToString as the HTTP method, so each name must spell a
    /// verb exactly; the numeric values play no part in the request.
    /// </summary>
    public enum RequestType
    {
        GET = 0,
        POST = 1,
        PUT = 2
    }


    /// <summary>
    /// Este método crea una request del tipo especificado en la ruta indicada para conectarse
    /// con el servidor, con un buffer para la respuesta y la cabecera de JSON.
    /// </summary>
    UnityWebRequest CreateGetRequest(string path, RequestType type = RequestType.GET)
    {
        // type.ToString() yields "GET", "POST" or "PUT" as the method string; no upload handler is
        // attached, so no request body is sent whichever verb is chosen.
        var request = new UnityWebRequest(path, type.ToString());

        // Buffering the body is what lets the caller read downloadHandler.text once the request
        // completes; without a download handler there would be no response text to deserialize.
        request.downloadHandler = new DownloadHandlerBuffer();
        // The request is returned unsent: the caller must still call SendWebRequest and holds the
        // only reference to it, as nothing here disposes it.
        request.SetRequestHeader("Content-type", "application/json");

        return request;
    }

    /// <summary>
    /// Esta coroutine obtiene en cada paso las coordenadas de los robots y de las cajas,
    /// enviando las solicitudes una tras otra; cuando todas han regresado, coloca los
    /// objetos en sus nuevas posiciones y pasa al siguiente paso.
    /// </summary>
    IEnumerator GetSingleLocation()
    {
        // The loop lasts as long as Unity keeps the coroutine running, and each pass takes the 0.2
        // second wait plus twenty server round trips in series.
        while (true)
        {
            //Time to delay
            yield return new WaitForSeconds(0.2f);

            //Create the get requests
            var uri = "http://127.0.0.1:10202/robots/" + ((actualStep * 5) + 0).ToString();
            // Robot record ids advance five per step: step 0 asks for ids 0 to 4, step 3 for ids
            // 15 to 19.
            var uri2 = "http://127.0.0.1:10202/robots/" + ((actualStep*5) + 1).ToString();
            var uri3 = "http://127.0.0.1:10202/robots/" + ((actualStep*5) + 2).ToString();
            var uri4 = "http://127.0.0.1:10202/robots/" + ((actualStep*5) + 3).ToString();
            var uri5 = "http://127.0.0.1:10202/robots/" + ((actualStep*5) + 4).ToString();

            // Each yield waits for that request to finish before the next is created, so the
            // requests run strictly in sequence and a slow server lengthens every step.
            UnityWebRequest getRequest1 = CreateGetRequest(uri, RequestType.GET);
            yield return getRequest1.SendWebRequest();
            UnityWebRequest getRequest2 = CreateGetRequest(uri2, RequestType.GET);
            yield return getRequest2.SendWebRequest();
            UnityWebRequest getRequest3 = CreateGetRequest(uri3, RequestType.GET);
            yield return getRequest3.SendWebRequest();
            UnityWebRequest getRequest4 = CreateGetRequest(uri4, RequestType.GET);
            yield return getRequest4.SendWebRequest();
            UnityWebRequest getRequest5 = CreateGetRequest(uri5, RequestType.GET);
            yield return getRequest5.SendWebRequest();

            //Try to get box positions
            var uriBox = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 0).ToString();
            // Box record ids advance fifteen per step but start one block ahead of the step
            // number: step 0 asks for ids 15 to 29, step 2 for ids 45 to 59.
            var uriBox2 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 1).ToString();
            var uriBox3 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 2).ToString();
            var uriBox4 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 3).ToString();
            var uriBox5 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 4).ToString();
            var uriBox6 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 5).ToString();
            var uriBox7 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 6).ToString();
            var uriBox8 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 7).ToString();
            var uriBox9 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 8).ToString();
            var uriBox10 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 9).ToString();
            var uriBox11 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 10).ToString();
            var uriBox12 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 11).ToString();
            var uriBox13 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 12).ToString();
            var uriBox14 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 13).ToString();
            var uriBox15 = "http://127.0.0.1:10202/boxes/" + (((actualStep+1) * 15) + 14).ToString();

            // Sent in the same sequential way as the robot requests; all twenty responses are kept
            // until the success check below decides whether any of them is used.
            UnityWebRequest getBoxRequest1 = CreateGetRequest(uriBox, RequestType.GET);
            yield return getBoxRequest1.SendWebRequest();
            UnityWebRequest getBoxRequest2 = CreateGetRequest(uriBox2, RequestType.GET);
            yield return getBoxRequest2.SendWebRequest();
            UnityWebRequest getBoxRequest3 = CreateGetRequest(uriBox3, RequestType.GET);
            yield return getBoxRequest3.SendWebRequest();
            UnityWebRequest getBoxRequest4 = CreateGetRequest(uriBox4, RequestType.GET);
            yield return getBoxRequest4.SendWebRequest();
            UnityWebRequest getBoxRequest5 = CreateGetRequest(uriBox5, RequestType.GET);
            yield return getBoxRequest5.SendWebRequest();
            UnityWebRequest getBoxRequest6 = CreateGetRequest(uriBox6, RequestType.GET);
            yield return getBoxRequest6.SendWebRequest();
            UnityWebRequest getBoxRequest7 = CreateGetRequest(uriBox7, RequestType.GET);
            yield return getBoxRequest7.SendWebRequest();
            UnityWebRequest getBoxRequest8 = CreateGetRequest(uriBox8, RequestType.GET);
            yield return getBoxRequest8.SendWebRequest();
            UnityWebRequest getBoxRequest9 = CreateGetRequest(uriBox9, RequestType.GET);
            yield return getBoxRequest9.SendWebRequest();
            UnityWebRequest getBoxRequest10 = CreateGetRequest(uriBox10, RequestType.GET);
            yield return getBoxRequest10.SendWebRequest();
            UnityWebRequest getBoxRequest11 = CreateGetRequest(uriBox11, RequestType.GET);
            yield return getBoxRequest11.SendWebRequest();
            UnityWebRequest getBoxRequest12 = CreateGetRequest(uriBox12, RequestType.GET);
            yield return getBoxRequest12.SendWebRequest();
            UnityWebRequest getBoxRequest13 = CreateGetRequest(uriBox13, RequestType.GET);
            yield return getBoxRequest13.SendWebRequest();
            UnityWebRequest getBoxRequest14 = CreateGetRequest(uriBox14, RequestType.GET);
            yield return getBoxRequest14.SendWebRequest();
            UnityWebRequest getBoxRequest15 = CreateGetRequest(uriBox15, RequestType.GET);
            yield return getBoxRequest15.SendWebRequest();

            //if any request has failed its error will be displayed in the console, and nothing moves
            var failedRequest = System.Array.Find(new[] { getRequest1, getRequest2, getRequest3, getRequest4, getRequest5,
                getBoxRequest1, getBoxRequest2, getBoxRequest3, getBoxRequest4, getBoxRequest5,
                getBoxRequest6, getBoxRequest7, getBoxRequest8, getBoxRequest9, getBoxRequest10,
                getBoxRequest11, getBoxRequest12, getBoxRequest13, getBoxRequest14, getBoxRequest15 },
                request => request.result != UnityWebRequest.Result.Success);
            // Array.Find returns the first unsuccessful request in the order listed, robots before
            // boxes, so when several fail only that one's error is logged; no object moves this
            // step, yet the counter still advances and the step is not retried.
            if (failedRequest != null) {
                Debug.LogError(failedRequest.error);
            }
            else {
                //Apply the new position to the robot
                StatusRobot st1 = JsonConvert.DeserializeObject<StatusRobot>(getRequest1.downloadHandler.text);
                // Server x_cor goes to x and y_cor to z, with the height one unit below this
                // component's own position, so moving the manager shifts every robot.
                // InvariantCulture makes "." the decimal separator on any locale; a null
                // coordinate or non-numeric text throws here, which ends the coroutine and stops
                // all later updates.
                var posit = new Vector3(float.Parse(st1.x_cor, CultureInfo.InvariantCulture), transform.position.y - 1, float.Parse(st1.y_cor, CultureInfo.InvariantCulture));
                // Only the exact text "False" selects black; everything else, including a null
                // cargo, takes the else branch.
                if (st1.cargo == "False"){
                    robot1.GetComponent<Renderer>().material.color = new Color(0, 0, 0);
                }else {
                    robot1.GetComponent<Renderer>().material.color = new Color(50, 50, 0);
                }
                // The position is replaced outright, so robots jump from one step's coordinates to
                // the next rather than moving smoothly.
                robot1.transform.position = posit;

                StatusRobot st2 = JsonConvert.DeserializeObject<StatusRobot>(getRequest2.downloadHandler.text);
                var posit2 = new Vector3(float.Parse(st2.x_cor, CultureInfo.InvariantCulture), transform.position.y - 1, float.Parse(st2.y_cor, CultureInfo.InvariantCulture));
                
                if (st2.cargo == "False"){
                    robot2.GetComponent<Renderer>().material.color = new Color(0, 0, 0);
                }else {
                    robot2.GetComponent<Renderer>().material.color = new Color(50, 50, 0);
                }
                robot2.transform.position = posit2;

                StatusRobot st3 = JsonConvert.DeserializeObject<StatusRobot>(getRequest3.downloadHandler.text);
                var posit3 = new Vector3(float.Parse(st3.x_cor, CultureInfo.InvariantCulture), transform.position.y - 1, float.Parse(st3.y_cor, CultureInfo.InvariantCulture));
                if (st3.cargo == "False"){
                    robot3.GetComponent<Renderer>().material.color = new Color(0, 0, 0);
                }else {
                    robot3.GetComponent<Renderer>().material.color = new Color(50, 50, 0);
                }
                robot3.transform.position = posit3;

                StatusRobot st4 = JsonConvert.DeserializeObject<StatusRobot>(getRequest4.downloadHandler.text);
                var posit4 = new Vector3(float.Parse(st4.x_cor, CultureInfo.InvariantCulture), transform.position.y - 1, float.Parse(st4.y_cor, CultureInfo.InvariantCulture));
                if (st4.cargo == "False"){
                    robot4.GetComponent<Renderer>().material.color = new Color(0, 0, 0);
                }else {
                    robot4.GetComponent<Renderer>().material.color = new Color(50, 50, 0);
                }
                robot4.transform.position = posit4;

                // Same parse, colour and move sequence as the first robot; each robot field is
                // tied to a fixed offset in the five-id block, here offset 4, so at step 0 this
                // reads id 4.
                StatusRobot st5 = JsonConvert.DeserializeObject<StatusRobot>(getRequest5.downloadHandler.text);
                var posit5 = new Vector3(float.Parse(st5.x_cor, CultureInfo.InvariantCulture), transform.position.y - 1, float.Parse(st5.y_cor, CultureInfo.InvariantCulture));
                if (st5.cargo == "False"){
                    robot5.GetComponent<Renderer>().material.color = new Color(0, 0, 0);
                }else {
                    robot5.GetComponent<Renderer>().material.color = new Color(50, 50, 0);
                }
                robot5.transform.position = posit5;

                //Manage the box position 
                string box1Data = getBoxRequest1.downloadHandler.text;
                // Logs the raw JSON of the first box only, once for each step that passed the
                // success check.
                print(box1Data);
                StatusBox stb1 = JsonConvert.DeserializeObject<StatusBox>(box1Data);
                // Boxes sit two units below this component, one unit lower than the robots;
                // parsing follows the same culture rules and throws on the same bad input.
                var box1Posit = new Vector3(float.Parse(stb1.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb1.y_cor, CultureInfo.InvariantCulture));
                box1.transform.position = box1Posit;

                StatusBox stb2 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest2.downloadHandler.text);
                var posB2 = new Vector3(float.Parse(stb2.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb2.y_cor, CultureInfo.InvariantCulture));
                // Each box field matches a fixed offset in the fifteen-id block; box2 takes offset
                // 1, so at step 0 it reads id 16.
                box2.transform.position = posB2;

                StatusBox stb3 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest3.downloadHandler.text);
                var posB3 = new Vector3(float.Parse(stb3.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb3.y_cor, CultureInfo.InvariantCulture));
                box3.transform.position = posB3;

                StatusBox stb4 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest4.downloadHandler.text);
                var posB4 = new Vector3(float.Parse(stb4.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb4.y_cor, CultureInfo.InvariantCulture));
                box4.transform.position = posB4;

                StatusBox stb5 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest5.downloadHandler.text);
                var posB5 = new Vector3(float.Parse(stb5.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb5.y_cor, CultureInfo.InvariantCulture));
                box5.transform.position = posB5;

                StatusBox stb6 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest6.downloadHandler.text);
                var posB6 = new Vector3(float.Parse(stb6.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb6.y_cor, CultureInfo.InvariantCulture));
                box6.transform.position = posB6;

                StatusBox stb7 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest7.downloadHandler.text);
                var posB7 = new Vector3(float.Parse(stb7.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb7.y_cor, CultureInfo.InvariantCulture));
                box7.transform.position = posB7;

                StatusBox stb8 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest8.downloadHandler.text);
                var posB8 = new Vector3(float.Parse(stb8.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb8.y_cor, CultureInfo.InvariantCulture));
                box8.transform.position = posB8;

                StatusBox stb9 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest9.downloadHandler.text);
                var posB9 = new Vector3(float.Parse(stb9.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb9.y_cor, CultureInfo.InvariantCulture));
                box9.transform.position = posB9;

                StatusBox stb10 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest10.downloadHandler.text);
                var posB10 = new Vector3(float.Parse(stb10.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb10.y_cor, CultureInfo.InvariantCulture));
                box10.transform.position = posB10;

                StatusBox stb11 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest11.downloadHandler.text);
                var posB11 = new Vector3(float.Parse(stb11.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb11.y_cor, CultureInfo.InvariantCulture));
                box11.transform.position = posB11;

                StatusBox stb12 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest12.downloadHandler.text);
                var posB12 = new Vector3(float.Parse(stb12.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb12.y_cor, CultureInfo.InvariantCulture));
                box12.transform.position = posB12;

                StatusBox stb13 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest13.downloadHandler.text);
                var posB13 = new Vector3(float.Parse(stb13.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb13.y_cor, CultureInfo.InvariantCulture));
                box13.transform.position = posB13;

                StatusBox stb14 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest14.downloadHandler.text);
                var posB14 = new Vector3(float.Parse(stb14.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb14.y_cor, CultureInfo.InvariantCulture));
                box14.transform.position = posB14;

                StatusBox stb15 = JsonConvert.DeserializeObject<StatusBox>(getBoxRequest15.downloadHandler.text);
                var posB15 = new Vector3(float.Parse(stb15.x_cor, CultureInfo.InvariantCulture), transform.position.y - 2, float.Parse(stb15.y_cor, CultureInfo.InvariantCulture));
                // The last box takes offset 14, so at step 0 it reads id 29; after this the loop
                // falls through to the step increment.
                box15.transform.position = posB15;
            }

            // Go to the next step
            actualStep += 1;
        }

    }
}
