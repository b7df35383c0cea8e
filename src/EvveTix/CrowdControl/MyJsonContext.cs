namespace EvveTix.CrowdControl {
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::EvveTix.CrowdControl.JSONProgramSend), TypeInfoPropertyName="CrowdControlJSON")]
    internal partial class MyJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
