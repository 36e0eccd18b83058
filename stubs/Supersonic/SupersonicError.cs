// Stand-in for the Supersonic ad SDK's error report (the stand-in's init never fails).
public class SupersonicError
{
}
