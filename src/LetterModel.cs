/*
 * Represents a mailbox letter with a title, a message and nullable attachments of an item, money,
 * crystal or decoration facility. Index fetches all letters, Receive calls the letter's receive
 * route and hands back a freshly parsed letter, and Destroy deletes the letter by id.
 */
using UnityEngine;

public class LetterModel : BaseModel
{
    public string   title;
    public string   message;
    /// <summary>
    /// The attachment fields are nullable, so an absent value stays null and is kept apart from
    /// zero.
    /// </summary>
    public int? mstItemId;
    public int? mstItemAmount;
    public int? money;
    public int? crystal;
    public int? mstDecorationFacilityId;
    public int? mstDecorationFacilityAmount;
    public GameTime sendAt;
    public bool     read;
    public FacilityModel[]  decorationFacilities;

    private static readonly string ResourcePath = "/api/letters";

    public static void Index(System.Action<LetterModel[]> onSuccess = null)
    {
        System.Action<LetterModel[]> handler = (LetterModel[] models)=>
        {
            if (onSuccess != null)
            {
                onSuccess(models);
            }
        };
        Net.HTTP.GetAndParse<LetterModel[]>
        (
            ResourcePath,
            null,
            handler
        );

    }

    public void Receive(System.Action<LetterModel> onSuccess = null)
    {
        System.Action<LetterModel> handler = (model)=>
        {
            if (onSuccess != null)
            {
                onSuccess(model);
            }
        };
        // Uses GET and passes a new parsed LetterModel to the callback; the fields of this
        // instance are not updated.
        Net.HTTP.GetAndParse<LetterModel>
        (
            ResourcePath + "/" + this.id + "/" + "receive",
            null,
            handler
        );

    }

    public void Destroy(System.Action onSuccess = null)
    {
        Net.HTTP.Delete
        (
            ResourcePath + "/" + id,
            null,
            (http) =>
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
        );
    }
}
