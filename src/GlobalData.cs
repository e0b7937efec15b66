public static class GlobalData {
    //the level chosen in the level list
    public static int selectedLevel = 1;
}
