/* AE Weather (Metro) client script: the tiles' markup needs no script of its own. */
