/*
 * Retrofit converter that sends JSON AES-encrypted inside a RequestDO data field and decrypts
 * response bodies before parsing them.
 */
using System;
using Newtonsoft.Json;
using Retrofit.Converter;
using UnityEngine;

public class IxrobexApiConverter : Converter
{
    public T FromBody<T>(string body)
    {
        // Quotes are stripped so a JSON string body becomes the bare ciphertext, and empty or "[]"
        // bodies give default(T).
        body = body?.Replace("\"", "");
        if (body == null || body == "" || body == "[]") return default(T);
        

        string decBody = CyptoUtil.AESDecrypt(body);
        Debug.Log("DecBody length : " + (decBody == null ? 0 : decBody.Length));

        return JsonConvert.DeserializeObject<T>(decBody);
    }

    public string ToBody(object data)
    {
        string json = JsonConvert.SerializeObject(data);
        string encBody = CyptoUtil.AESEncrypt(json);

        RequestDO request = new RequestDO();
        request.data = encBody;

        return JsonConvert.SerializeObject(request);
    }
}
