/*
 * Defines the serializable shapes a family tree arrives in, and the singleton that loads the tree
 * and turns it into cards. Initialize asks FamilyTreeModel.Index for the tree of the home user or
 * of the host player. Inside the callback it wraps the model in a PrimogenialCouple, then runs
 * CoupleTreeBuilder.Build and FamilyTreeLayout.Layout in that order. Only then does it raise the
 * flag that IsInitializeEnd reports. Build must come first because Layout places cards by the
 * generation and family line that Build assigns.
 */
using Newtonsoft.Json;
using System;

/// <summary>
/// One person. headGeneration orders the heads in CoupleTreeBuilder, so two heads with the same
/// value make its dictionary Add throw.
/// </summary>
[Serializable]
public class FamilyRecordData {
  public int avatarId;
  /// <summary>
  /// isHead picks the Head relation; otherwise a blood relative shows as Other and a spouse as
  /// Spouse.
  /// </summary>
  public bool isHead;
  public int headGeneration;
  public bool male;
  public string avatarName;
  public string playerName;
}

/// <summary>
/// One node of the tree: a blood relative, a spouse that is null when unmarried, and child couples.
/// OffspringCouple reads children without a null check, so a leaf needs an empty array.
/// </summary>
[Serializable]
public class CoupleData {
  public FamilyRecordData bloodRelative;
  public FamilyRecordData spouse;
  /// <summary>
  /// Picks the adoptee line style for the line drawn down to this couple.
  /// </summary>
  public bool isAdopted;
  public CoupleData[] children;
}

public class FamilyTree : SingletonBehaviour<FamilyTree> {
  /// <summary>
  /// Raised only inside the model callback, which may run after Initialize has returned.
  /// </summary>
  bool initEnd;

  /// <summary>
  /// Serialized so the card prefab, grid size and line prefabs come from the inspector.
  /// </summary>
  [UnityEngine.SerializeField] FamilyTreeLayout layout = new FamilyTreeLayout();

  public void Initialize() {
    GetFamilyTreeModel((FamilyTreeModel model) => {
      var root = new PrimogenialCouple(model);
      CoupleTreeBuilder builder = new CoupleTreeBuilder();
      builder.Build(root);
      layout.Layout(root);
      initEnd = true;
    });
  }

  void GetFamilyTreeModel(Action<FamilyTreeModel> callback) {

    // id.Value is read below without a check, so both branches must yield a value.
    int? id;

    if (IngameController.IsHome) {
      id = SingletonBehaviour<GameController>.Instance.User.id;
    } else {
      id = IngameController.HostPlayerId;
    }

    FamilyTreeModel.Index(id.Value, callback);
  }

  void GetFamilyTreeModelStub(Action<FamilyTreeModel> callback) {
    // Inline JSON in the same nested children/bloodRelative/spouse shape; a null spouse and empty
    // children arrays mark unmarried couples and leaves. The callback runs before this method
    // returns.
    var json = @"
{
  ""children"": [
    {
      ""bloodRelative"": {""isHead"": true, ""headGeneration"": 1, ""male"": true, ""avatarName"": ""pikachu"", ""playerName"": ""satoshi""},
      ""spouse"": {""isHead"": true, ""headGeneration"": 2, ""male"": false, ""avatarName"": ""poppo"", ""playerName"": ""shigeru""},
      ""children"": [
        {
          ""bloodRelative"": {""isHead"": true, ""headGeneration"": 3, ""male"": true, ""avatarName"": ""hitokage"", ""playerName"": ""satoshi""},
          ""spouse"": {""isHead"": false, ""headGeneration"": 0, ""male"": false, ""avatarName"": ""pigeon"", ""playerName"": ""shigeru""},
          ""children"": [
            {
              ""bloodRelative"": {""isHead"": true, ""headGeneration"": 4, ""male"": false, ""avatarName"": ""zenigame"", ""playerName"": ""satoshi""},
              ""spouse"": {""isHead"": false, ""headGeneration"": 0, ""male"": true, ""avatarName"": ""koratta"", ""playerName"": ""musashi""},
              ""children"": [
                {
                  ""bloodRelative"": {""isHead"": true, ""headGeneration"": 6, ""male"": false, ""avatarName"": ""fushigidane"", ""playerName"": ""satoshi""},
                  ""spouse"": {""isHead"": false, ""headGeneration"": 0, ""male"": true, ""avatarName"": ""sonance"", ""playerName"": ""musashi""},
                  ""children"": [
                    {
                      ""isAdopted"": true,
                      ""bloodRelative"": {""isHead"": true, ""headGeneration"": 10, ""male"": false, ""avatarName"": ""fushigidane"", ""playerName"": ""satoshi""},
                      ""spouse"": null,
                      ""children"": []
                    },
                    {
                      ""isAdopted"": true,
                      ""bloodRelative"": {""isHead"": true, ""headGeneration"": 11, ""male"": false, ""avatarName"": ""fushigidane"", ""playerName"": ""satoshi""},
                      ""spouse"": null,
                      ""children"": []
                    }
                  ]
                }
              ]
            }
          ]
        },
        {
          ""isAdopted"": true,
          ""bloodRelative"": {""isHead"": false, ""headGeneration"": 0, ""male"": true, ""avatarName"": ""Arathorn"", ""playerName"": ""satoshi""},
          ""spouse"": {""isHead"": false, ""headGeneration"": 0, ""male"": false, ""avatarName"": ""pigeon"", ""playerName"": ""shigeru""},
          ""children"": [
            {
              ""bloodRelative"": {""isHead"": true, ""headGeneration"": 5, ""male"": true, ""avatarName"": ""Aragorn"", ""playerName"": ""satoshi""},
              ""spouse"": null,
              ""children"": [
                {
                  ""isAdopted"": true,
                  ""bloodRelative"": {""isHead"": true, ""headGeneration"": 8, ""male"": true, ""avatarName"": ""Frodo"", ""playerName"": ""satoshi""},
                  ""spouse"": null,
                  ""children"": [
                  ]
                },
                {
                  ""isAdopted"": false,
                  ""bloodRelative"": {""isHead"": true, ""headGeneration"": 9, ""male"": true, ""avatarName"": ""Sam"", ""playerName"": ""satoshi""},
                  ""spouse"": null,
                  ""children"": [
                  ]
                }
              ]
            }
          ]
        }
      ]
    },
    {
      ""bloodRelative"": {""isHead"": false, ""headGeneration"": 0, ""male"": true, ""avatarName"": ""Arathorn"", ""playerName"": ""satoshi""},
      ""spouse"": {""isHead"": false, ""headGeneration"": 0, ""male"": false, ""avatarName"": ""pigeon"", ""playerName"": ""shigeru""},
      ""children"": [
        {
          ""bloodRelative"": {""isHead"": true, ""headGeneration"": 7, ""male"": true, ""avatarName"": ""Aragorn"", ""playerName"": ""satoshi""},
          ""spouse"": null,
          ""children"": []
        }
      ]
    }
  ]
}
";
    FamilyTreeModel model = JsonConvert.DeserializeObject<FamilyTreeModel>(json);
    callback.Invoke(model);
  }

  /// <summary>
  /// True once both Build and Layout have run; callers can poll it after Initialize.
  /// </summary>
  public bool IsInitializeEnd() {
    return initEnd;
  }
}
