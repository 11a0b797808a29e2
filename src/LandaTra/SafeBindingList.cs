/*
 * Skips the next ListChanged notification after an AddingNew handler leaves NewObject null,
 * counting each such case in ErrorCount, and can copy its items into another list of the same
 * type.
 */
using System.ComponentModel;

namespace LandaTra
{
  [System.Serializable]
  public class SafeBindingList<T> : BindingList<T>
  {
    private bool failedToAdd;
    private int ErrorCount;
    protected override void OnListChanged(ListChangedEventArgs e)
    {
      if (!failedToAdd)
      {
        base.OnListChanged(e);
      }

      failedToAdd = false;
    }

    protected override void OnAddingNew(AddingNewEventArgs e)
    {
      base.OnAddingNew(e);
      failedToAdd = e.NewObject == null;
      if (failedToAdd)
      {
        ErrorCount++;
      }
    }

    public void CopyTo(SafeBindingList<T> target)
    {
      // Copying onto itself is skipped, because Clear would otherwise empty the source before the
      // loop reads it.
      if ((object)this != target)
      {
        target.Clear();
        foreach (T item in this)
        {
          target.Add(item);
        }
      }
    }
  }
}
