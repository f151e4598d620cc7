namespace BusinessObjects.BusinessObjects;

public class WsMessage
{
}
