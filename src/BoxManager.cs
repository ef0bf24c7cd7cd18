/*
 * Polls a local HTTP server for the state of 15 objects and mirrors that state onto 15 scene
 * objects. Start launches one endless coroutine, and each pass of it builds 15 consecutive ids
 * from the shared actualStep counter and fetches them one after another through CreateGetRequest.
 * If every request succeeds, each JSON body is turned into a StatusBox, and its coordinates and
 * binded flag set the matching object's position and color. actualStep then goes up by one, so
 * each pass reads the next block of 15 ids.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;

public class BoxManager : MonoBehaviour
{
    // Referencia al objeto de la caja 1
    [SerializeField] private GameObject box1;
    /// <summary>
    /// Each box field must be assigned in the inspector and carry a Renderer; an empty slot or a
    /// missing Renderer throws when a successful pass reaches that box, which ends the coroutine.
    /// </summary>
    [SerializeField] private GameObject box2;
    [SerializeField] private GameObject box3;
    [SerializeField] private GameObject box4;
    [SerializeField] private GameObject box5;
    [SerializeField] private GameObject box6;
    [SerializeField] private GameObject box7;
    [SerializeField] private GameObject box8;
    [SerializeField] private GameObject box9;
    [SerializeField] private GameObject box10;
    [SerializeField] private GameObject box11;
    [SerializeField] private GameObject box12;
    [SerializeField] private GameObject box13;
    [SerializeField] private GameObject box14;
    [SerializeField] private GameObject box15;

    /// <summary>
    /// Block counter shared by every pass; it starts at 0 and changes only at the end of a pass, so
    /// pass n asks for ids 15n to 15n+14.
    /// </summary>
    private int actualStep;

    // Start is called before the first frame update
    void Start()
    {
        // One coroutine drives all polling; Unity stops it if this object is disabled or
        // destroyed, and nothing here restarts it.
        StartCoroutine(GetSingleLocation());
    }



    /// <summary>
    /// Builds an unsent request whose verb is the enum name as text, for example "GET" for the
    /// default. The DownloadHandlerBuffer keeps the response body in memory so the caller can read
    /// downloadHandler.text once the send finishes.
    /// </summary>
    UnityWebRequest CreateGetRequest(string path, RequestType type = RequestType.GET)
    {
        // Initialize web request and setup downloadHandler
        var webRequest = new UnityWebRequest(path, type.ToString());
        // Without a download handler the body would not be kept, and downloadHandler would be null
        // when the results are parsed.
        webRequest.downloadHandler = new DownloadHandlerBuffer();

        // The request has no upload handler, so this header only labels it; no body is sent.
        webRequest.SetRequestHeader("Content-type", "application/json");

        // The caller owns the request and must send it; this method performs no network work.
        return webRequest;
    }



    /// <summary>
    /// Runs forever: wait, fetch 15 records in order, apply them only if all 15 succeeded, then
    /// advance the block.
    /// </summary>
    IEnumerator GetSingleLocation()
    {
        while(true){
            // The wait comes first, so the first requests leave half a second after Start and each
            // pass lasts 0.5 s plus the time of all 15 round trips.
            yield return new WaitForSeconds(0.5f);

            // First id of the block: with actualStep at 2 this is 30, and the ids below run from
            // 31 to 44.
            int num1 = (actualStep*15);
            string queryLocation = "http://127.0.0.1:10202/robots/" + num1.ToString();
            
            int num2 = (actualStep*15)+1; // numero de paquete, predeterminada en python
            string uri2 = "http://127.0.0.1:10202/robots/" + num2.ToString();

            int num3 = (actualStep*15)+2; // numero de paquete, predeterminada en python
            string uri3 = "http://127.0.0.1:10202/robots/" + num3.ToString();

            int num4 = (actualStep*15)+3; // numero de paquete, predeterminada en python
            string uri4 = "http://127.0.0.1:10202/robots/" + num4.ToString();

            int num5 = (actualStep*15)+4; // numero de paquete, predeterminada en python
            string uri5 = "http://127.0.0.1:10202/robots/" + num5.ToString();

            int num6 = (actualStep*15)+5; // numero de paquete, predeterminada en python
            string uri6 = "http://127.0.0.1:10202/robots/" + num6.ToString();

            int num7 = (actualStep*15)+6; // numero de paquete, predeterminada en python
            string uri7 = "http://127.0.0.1:10202/robots/" + num7.ToString();

            int num8 = (actualStep*15)+7; // numero de paquete, predeterminada en python
            string uri8 = "http://127.0.0.1:10202/robots/" + num8.ToString();

            int num9 = (actualStep*15)+8; // numero de paquete, predeterminada en python
            string uri9 = "http://127.0.0.1:10202/robots/" + num9.ToString();

            int num10 = (actualStep*15)+9; // numero de paquete, predeterminada en python
            string uri10 = "http://127.0.0.1:10202/robots/" + num10.ToString();

            int num11 = (actualStep*15)+10; // numero de paquete, predeterminada en python
            string uri11 = "http://127.0.0.1:10202/robots/" + num11.ToString();

            int num12 = (actualStep*15)+11; // numero de paquete, predeterminada en python
            string uri12 = "http://127.0.0.1:10202/robots/" + num12.ToString();

            int num13 = (actualStep*15)+12; // numero de paquete, predeterminada en python
            string uri13 = "http://127.0.0.1:10202/robots/" + num13.ToString();

            int num14 = (actualStep*15)+13; // numero de paquete, predeterminada en python
            string uri14 = "http://127.0.0.1:10202/robots/" + num14.ToString();

            int num15 = (actualStep*15)+14; // numero de paquete, predeterminada en python
            string uri15 = "http://127.0.0.1:10202/robots/" + num15.ToString();


            // Send requests and wait until done
            var getRequest1 = this.CreateGetRequest(queryLocation);
            // Each yield waits until that request finishes before the next one is created, so the
            // 15 requests go out in series, never in parallel.
            yield return getRequest1.SendWebRequest();

            var getRequest2 = this.CreateGetRequest(uri2);
            yield return getRequest2.SendWebRequest();

            var getRequest3 = this.CreateGetRequest(uri3);
            yield return getRequest3.SendWebRequest();

            var getRequest4 = this.CreateGetRequest(uri4);
            yield return getRequest4.SendWebRequest();

            var getRequest5 = this.CreateGetRequest(uri5);
            yield return getRequest5.SendWebRequest();

            var getRequest6 = this.CreateGetRequest(uri6);
            yield return getRequest6.SendWebRequest();

            var getRequest7 = this.CreateGetRequest(uri7);
            yield return getRequest7.SendWebRequest();

            var getRequest8 = this.CreateGetRequest(uri8);
            yield return getRequest8.SendWebRequest();

            var getRequest9 = this.CreateGetRequest(uri9);
            yield return getRequest9.SendWebRequest();

            var getRequest10 = this.CreateGetRequest(uri10);
            yield return getRequest10.SendWebRequest();

            var getRequest11 = this.CreateGetRequest(uri11);
            yield return getRequest11.SendWebRequest();

            var getRequest12 = this.CreateGetRequest(uri12);
            yield return getRequest12.SendWebRequest();

            var getRequest13 = this.CreateGetRequest(uri13);
            yield return getRequest13.SendWebRequest();

            var getRequest14 = this.CreateGetRequest(uri14);
            yield return getRequest14.SendWebRequest();

            var getRequest15 = this.CreateGetRequest(uri15);
            yield return getRequest15.SendWebRequest();

            // Check for errors
            var failedRequest = System.Array.Find(new[] { getRequest1, getRequest2, getRequest3, getRequest4, getRequest5,
                getRequest6, getRequest7, getRequest8, getRequest9, getRequest10,
                getRequest11, getRequest12, getRequest13, getRequest14, getRequest15 },
                request => request.result != UnityWebRequest.Result.Success);
            // Array.Find returns only the first request whose result is not Success, so at most
            // one error is logged. In that case no box moves or changes color during this pass.
            if (failedRequest != null)
            {
                // Only the error text of that first failure is logged; the other requests in the
                // block are not reported.
                Debug.LogError(failedRequest.error);
            }
            else
            {
                // The body must be a JSON object whose keys match StatusBox; keys are matched to
                // properties without regard to case, and keys with no matching property are
                // ignored.
                var statusBox1 = JsonConvert.DeserializeObject<StatusBox>(getRequest1.downloadHandler.text);
                // x_cor becomes world X and y_cor becomes world Z, while the height is copied from
                // this manager's own transform so all boxes share one Y. The invariant culture
                // means "." is the decimal separator; a missing or non-numeric value throws and
                // ends the coroutine.
                Vector3 location1 = new Vector3(float.Parse(statusBox1.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox1.y_cor, CultureInfo.InvariantCulture));

                // The comparison is exact and case-sensitive: only the text "False" takes this
                // branch, and "false", null or any other value takes the else branch.
                if(statusBox1.binded == "False"){
                    // The two colors share red 100 and green 50 and differ only in blue, which is
                    // 0 here and 100 in the else branch.
                    box1.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box1.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }

                // Position is set after the color, so a box is moved only once its status has been
                // parsed and applied.
                box1.transform.position = location1;





                // Same steps as the first box, using the second id of the block (15n+1).
                var statusBox2 = JsonConvert.DeserializeObject<StatusBox>(getRequest2.downloadHandler.text);
                Vector3 location2 = new Vector3(float.Parse(statusBox2.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox2.y_cor, CultureInfo.InvariantCulture));

                if(statusBox2.binded == "False"){
                    box2.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box2.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }

                box2.transform.position = location2;





                // Third id of the block (15n+2), applied with the same parsing, color rule and
                // placement.
                var statusBox3 = JsonConvert.DeserializeObject<StatusBox>(getRequest3.downloadHandler.text);
                Vector3 location3 = new Vector3(float.Parse(statusBox3.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox3.y_cor, CultureInfo.InvariantCulture));

                if(statusBox3.binded == "False"){
                    box3.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box3.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }

                box3.transform.position = location3;





                // Fourth id (15n+3); the same exact "False" check decides the color.
                var statusBox4 = JsonConvert.DeserializeObject<StatusBox>(getRequest4.downloadHandler.text);
                Vector3 location4 = new Vector3(float.Parse(statusBox4.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox4.y_cor, CultureInfo.InvariantCulture));

                if(statusBox4.binded == "False"){
                    box4.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box4.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }

                box4.transform.position = location4;



                // Fifth id (15n+4); the height again comes from this manager, not from the server
                // data.
                var statusBox5 = JsonConvert.DeserializeObject<StatusBox>(getRequest5.downloadHandler.text);
                Vector3 location5 = new Vector3(float.Parse(statusBox5.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox5.y_cor, CultureInfo.InvariantCulture));

                if(statusBox5.binded == "False"){
                    box5.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box5.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }

                box5.transform.position = location5;




                // Sixth id (15n+5), same parse, color and move sequence.
                var statusBox6 = JsonConvert.DeserializeObject<StatusBox>(getRequest6.downloadHandler.text);
                Vector3 location6 = new Vector3(float.Parse(statusBox6.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox6.y_cor, CultureInfo.InvariantCulture));

                if(statusBox6.binded == "False"){
                    box6.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box6.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box6.transform.position = location6;




                // Seventh id (15n+6).
                var statusBox7 = JsonConvert.DeserializeObject<StatusBox>(getRequest7.downloadHandler.text);
                Vector3 location7 = new Vector3(float.Parse(statusBox7.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox7.y_cor, CultureInfo.InvariantCulture));

                if(statusBox7.binded == "False"){
                    box7.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box7.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box7.transform.position = location7;



                // Eighth id (15n+7).
                var statusBox8 = JsonConvert.DeserializeObject<StatusBox>(getRequest8.downloadHandler.text);
                Vector3 location8 = new Vector3(float.Parse(statusBox8.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox8.y_cor, CultureInfo.InvariantCulture));

                if(statusBox8.binded == "False"){
                    box8.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box8.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box8.transform.position = location8;




                // Ninth id (15n+8).
                var statusBox9 = JsonConvert.DeserializeObject<StatusBox>(getRequest9.downloadHandler.text);
                Vector3 location9 = new Vector3(float.Parse(statusBox9.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox9.y_cor, CultureInfo.InvariantCulture));

                if(statusBox9.binded == "False"){
                    box9.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box9.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box9.transform.position = location9;




                // Tenth id (15n+9).
                var statusBox10 = JsonConvert.DeserializeObject<StatusBox>(getRequest10.downloadHandler.text);
                Vector3 location10 = new Vector3(float.Parse(statusBox10.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox10.y_cor, CultureInfo.InvariantCulture));

                if(statusBox10.binded == "False"){
                    box10.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box10.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box10.transform.position = location10;




                // Eleventh id (15n+10).
                var statusBox11 = JsonConvert.DeserializeObject<StatusBox>(getRequest11.downloadHandler.text);
                Vector3 location11 = new Vector3(float.Parse(statusBox11.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox11.y_cor, CultureInfo.InvariantCulture));

                if(statusBox11.binded == "False"){
                    box11.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box11.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box11.transform.position = location11;




                // Twelfth id (15n+11).
                var statusBox12 = JsonConvert.DeserializeObject<StatusBox>(getRequest12.downloadHandler.text);
                Vector3 location12 = new Vector3(float.Parse(statusBox12.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox12.y_cor, CultureInfo.InvariantCulture));

                if(statusBox12.binded == "False"){
                    box12.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box12.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box12.transform.position = location12;



                // Thirteenth id (15n+12).
                var statusBox13 = JsonConvert.DeserializeObject<StatusBox>(getRequest13.downloadHandler.text);
                Vector3 location13 = new Vector3(float.Parse(statusBox13.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox13.y_cor, CultureInfo.InvariantCulture));

                if(statusBox13.binded == "False"){
                    box13.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box13.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box13.transform.position = location13;



                // Fourteenth id (15n+13).
                var statusBox14 = JsonConvert.DeserializeObject<StatusBox>(getRequest14.downloadHandler.text);
                Vector3 location14 = new Vector3(float.Parse(statusBox14.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox14.y_cor, CultureInfo.InvariantCulture));

                if(statusBox14.binded == "False"){
                    box14.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box14.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box14.transform.position = location14;



                // Last id of the block (15n+14); after this box all 15 objects show the same
                // pass's data.
                var statusBox15 = JsonConvert.DeserializeObject<StatusBox>(getRequest15.downloadHandler.text);
                Vector3 location15 = new Vector3(float.Parse(statusBox15.x_cor, CultureInfo.InvariantCulture), transform.position.y, float.Parse(statusBox15.y_cor, CultureInfo.InvariantCulture));

                if(statusBox15.binded == "False"){
                    box15.GetComponent<Renderer>().material.color = new Color(100f, 50f, 0f); // Rojo cuando esta distruido
                }
                else{
                    box15.GetComponent<Renderer>().material.color = new Color(100f, 50f, 100f);
                }
                box15.transform.position = location15;
            }


            // Advances after every pass, whether it failed or succeeded, so a failed block is not
            // retried and the next pass asks for the following 15 ids.
            actualStep++;
        }

    }
    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Target type for each response; every field is a string, so numbers and flags arrive as text
    /// and are converted or compared by the coroutine.
    /// </summary>
    public class StatusBox
    {
        /// <summary>
        /// Read as text and compared with "False"; a JSON boolean false would arrive as "False"
        /// under Newtonsoft's default conversion.
        /// </summary>
        public string binded{ get; set; }
        public string mensaje{ get; set; }
        /// <summary>
        /// Horizontal coordinates as text; y_cor is placed on Unity's Z axis, not Y.
        /// </summary>
        public string x_cor{ get; set; }
        public string y_cor{ get; set; }
    }
    /// <summary>
    /// Only the member names matter to CreateGetRequest, since it passes ToString() as the HTTP
    /// verb; the numeric values are not used.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// Default verb for CreateGetRequest, and the only one used in this class.
        /// </summary>
        GET = 0,
        POST = 1,
        PUT = 2
    }
}
