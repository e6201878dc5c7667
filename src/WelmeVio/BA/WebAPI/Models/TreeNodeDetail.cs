/*
 * Base tree-node detail with a type tag; ToString emits its JSON.
 */
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models
{
  public class TreeNodeDetail
  {
    public string DetailType { get; set; }

    public override string ToString() => JsonConvert.SerializeObject(this);
  }
}
