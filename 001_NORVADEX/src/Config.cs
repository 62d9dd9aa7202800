public class Config
{
}
