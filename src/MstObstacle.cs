/*
 * Obstacle placement row: grid position, item, category and direction, with no behavior.
 */
using System;

[Serializable]
public class MstObstacle {
  public int id;
  public int mstItemId;
  public int posU;
  public int posV;
  public ObstacleCategory category;
  public ObstacleDirection direction;
}
