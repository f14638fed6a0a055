using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// チュートリアルのデータ
/// Entityはコード生成時に必要となるのでMonoBehaviour
/// </summary>
public class TutorialData : MonoBehaviour
{
  public List<TutorialScene> scenes;
  public List<SupplementalTutorial> supplements;

#if UNITY_EDITOR
  /// <summary>
  /// スプレッドシートからデータを作成
  /// </summary>
  /// <param name="book">Book.</param>
  public void UpdateSpreadsheet(SpreadsheetWorkbook book)
  {
    // Both lists are rebuilt from scratch, so each call drops whatever a previous import produced.
    scenes = new List<TutorialScene>();
    supplements = new List<SupplementalTutorial>();

    // Sheet.0 Tutorials
    for (int r = 2, end = book.GetRowCount(0); r < end; r++)
    {
      // コメント行はスキップ
      if (book.GetString(0, r , 0).StartsWith("#"))
      {
        continue;
      }
      // EOF行で終了
      if (book.GetString(0, r , 0).StartsWith("[EOF]"))
      {
        break;
      }
    
      // Columns are read strictly left to right through c++, so the sheet's column order must
      // match this sequence exactly. Data rows start at index 2, and column 0 also carries the #
      // and [EOF] markers.
      int c = 0;
      // Enum.Parse throws on an empty or unknown name, so status, target type and butler position
      // must always hold exact enum names.
      var status = (UserTutorialStatus)Enum.Parse(typeof(UserTutorialStatus), book.GetString(0, r, c++));
      // Rows sharing a status join one scene in sheet order, and scenes keep the order in which
      // their status first appears.
      var scene = scenes.Find(s => s.status == status);
      if (scene == null)
      {
        scene = new TutorialScene();
        scene.status = status;
        scene.title = status.ToString();
        scene.tutorials = new List<Tutorial>();
        scenes.Add(scene);
      }
      var tutorial = new Tutorial();
      tutorial.topic = book.GetString(0, r, c++);
      tutorial.nextOnComplete = book.GetBool(0, r, c++);
      tutorial.showPopup = book.GetBool(0, r, c++);
      var popup = new Tutorial.Popup();
      var pType = book.GetString(0, r, c++);
      // An empty type cell leaves the default, Butler.
      if (pType != string.Empty)
      {
        popup.type = (Tutorial.Popup.Type)Enum.Parse(typeof(Tutorial.Popup.Type), pType);
      }
      popup.description = book.GetString(0, r, c++);
      popup.asset = book.GetString(0, r, c++);
      tutorial.popup = popup;

      var target = new Tutorial.Target();
      target.type = (Tutorial.Target.Type)Enum.Parse(typeof(Tutorial.Target.Type), book.GetString(0, r, c++));
      var facilityCategory = book.GetString(0, r, c++);
      // An empty cell leaves the enum's default value.
      if (facilityCategory != string.Empty)
      {
        target.facility = (FacilityCategory)Enum.Parse(typeof(FacilityCategory), facilityCategory);
      }
      target.facilityIndex = book.GetInteger(0, r, c++);
      // Arguments evaluate left to right, so the first of these two columns becomes GridUV's first
      // argument.
      target.uv = new GridUV(book.GetInteger(0, r, c++), book.GetInteger(0, r, c++));
      tutorial.target = target;

      tutorial.showFieldButler = book.GetBool(0, r, c++);

      var fieldButler = new Tutorial.FieldButlerFactory();
      fieldButler.message = book.GetString(0, r, c++);
      fieldButler.position = (Tutorial.FieldButlerFactory.ButlerPostion)Enum.Parse(typeof(Tutorial.FieldButlerFactory.ButlerPostion), book.GetString(0, r, c++));
      fieldButler.offset = new Vector2(book.GetInteger(0, r, c++), book.GetInteger(0, r, c++));
      tutorial.fieldButler = fieldButler;

      tutorial.unlockTarget = book.GetBool(0, r, c++);
      tutorial.showIndicator = book.GetBool(0, r, c++);
      tutorial.cameraFocusForce = book.GetBool(0, r, c++);
      tutorial.cameraOffset = new Vector2(book.GetInteger(0, r, c++), book.GetInteger(0, r, c++));
      tutorial.cameraFixZoom = book.GetBool(0, r, c++);
      tutorial.cameraFixZoomSize = book.GetFloat(0, r, c++);
      tutorial.eventTag = book.GetString(0, r, c++);
      scene.tutorials.Add(tutorial);
    }
    // Sheet.1 Supplements
    for (int r = 2, end = book.GetRowCount(1); r < end; r++)
    {
      // コメント行はスキップ
      if (book.GetString(1, r , 0).StartsWith("#"))
      {
        continue;
      }
      // EOF行で終了
      if (book.GetString(1, r , 0).StartsWith("[EOF]"))
      {
        break;
      }
      // Columns are category, asset and title, in that order.
      int c = 0;
      var tutorial = new SupplementalTutorial();
      tutorial.category = (SupplementalTutorialModel.Categories)Enum.Parse(typeof(SupplementalTutorialModel.Categories), book.GetString(1, r, c++));
      tutorial.asset = book.GetString(1, r, c++);
      tutorial.title = book.GetString(1, r, c++);
      supplements.Add(tutorial);
    }
  }
#endif
}
